/*
 * Holds one structural cross-section as a live set of values plus an editable draft, with rebar
 * and polygon data alongside. Live values sit in the section's own auto-properties, Modifiers and
 * Designer. The draft sits in the Draft object and in DraftDesigner. CopyLiveToDraft opens an edit
 * by copying live into draft, and CopyDraftToLive commits the draft back. CopyDraftFrom copies
 * another section's draft into this one without touching live values. Short upper-case aliases
 * forward to the long-named properties, so both names read and write the same storage; the two bar
 * classes at the end are plain data holders.
 */
using MIBEZO.Core.Model;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Every geometric, stiffness, material and reinforcement value is a public settable property
    /// with no validation. Strings default to empty and numbers to zero, so a fresh section reports
    /// zero area and zero inertia until something fills them in.
    /// </summary>
    public class StructuralSection : MIBEZO.Core.Model.IStructuralEntity
    {
        public string Name { get; set; } = string.Empty;

        public int Index { get; set; }

        public SectionType Type { get; set; } = SectionType.General;

    public int MaterialIndex { get; set; }

        public string MaterialName { get; set; } = string.Empty;

        public double Area { get; set; }

        public double TorsionalConstant { get; set; }

        public double MomentOfInertia33 { get; set; }

        public double MomentOfInertia22 { get; set; }

        public double ShearArea2 { get; set; }

        public double ShearArea3 { get; set; }

        public double SectionModulus33Pos { get; set; }

        public double SectionModulus33Neg { get; set; }

        public double SectionModulus22Pos { get; set; }

        public double SectionModulus22Neg { get; set; }

        public double PlasticModulus33 { get; set; }

        public double PlasticModulus22 { get; set; }

        public double RadiusGyration33 { get; set; }

        public double RadiusGyration22 { get; set; }

        public double Width { get; set; }

        public double Depth { get; set; }

        public double WebThickness { get; set; }

        public double WebThicknessB { get; set; }

        public double FlangeThickness { get; set; }

        public double FlangeThicknessB { get; set; }

        public double FlangeWidth { get; set; }

        public double FlangeWidthB { get; set; }

        public double CentroidX { get; set; }

        public double CentroidY { get; set; }

        public double Height { get; set; }

        public double OuterDiameter { get; set; }

        public double DesignThickness { get; set; }

        public string Description { get; set; } = string.Empty;

        public string LengthUnits { get; set; } = string.Empty;

        public double RotationAngle { get; set; }

        public string Model { get; set; } = string.Empty;

        public int IsLoaded { get; set; }

        public int Rotated33 { get; set; }

        public int Rotated22 { get; set; }

        public int IncludeRigidZone { get; set; }

        private string _sectionLabel = string.Empty;
        /// <summary>
        /// Setting Label turns null into an empty string and then overwrites Name with the same
        /// text. Setting Name does not touch Label, so the two stay equal only while Label is the
        /// last one written. For example, Label = null leaves both Label and Name as "".
        /// </summary>
        public string Label { get => _sectionLabel; set { _sectionLabel = value ?? string.Empty; Name = _sectionLabel; } }
        public string EdiStd { get; set; } = string.Empty;

        public string Designation { get; set; } = string.Empty;

        /// <summary>
        /// The list instance is get-only and is created once per section. Px and Py capture this
        /// same instance in the constructor, so callers can add, remove or edit points but can
        /// never swap in a different list.
        /// </summary>
        public List<StructuralSectionPolygonPoint> PolygonPoints { get; } = new List<StructuralSectionPolygonPoint>();

        /// <summary>
        /// Points is a separate, replaceable list, and PointCount is a plain integer. Nothing in
        /// this class ties PointCount to the length of Points or PolygonPoints, so whoever fills
        /// the lists sets the count.
        /// </summary>
        public List<IFCPoint> Points { get; set; } = new List<IFCPoint>();

        public int PointCount { get; set; }

        /// <summary>
        /// Px and Py are views over PolygonPoints built in the constructor, one bound to each
        /// point's X and one to its Y; they hold no coordinates of their own.
        /// </summary>
        public SectionPolygonCoordinateFacade Px { get; }

        public SectionPolygonCoordinateFacade Py { get; }

        /// <summary>
        /// Modifiers is settable and may be set to null. Both copy methods check for null here
        /// instead of failing.
        /// </summary>
        public StructuralSectionModifiers Modifiers { get; set; } = new StructuralSectionModifiers();

        public bool IsSectionDesigner { get; set; }

        public int DesignType { get; set; }

        /// <summary>
        /// Designer is the live designer object and DraftDesigner is its editable counterpart. The
        /// copy methods never replace either reference; they fill the existing objects through
        /// CopyFrom.
        /// </summary>
        public StructuralSectionDesigner Designer { get; set; } = new StructuralSectionDesigner();

        public StructuralSectionDesigner DraftDesigner { get; set; } = new StructuralSectionDesigner();

        /// <summary>
        /// Draft mirrors most live fields under the same names and stores the modifier factors as
        /// flat ModifiersXxx properties rather than as a nested object.
        /// </summary>
        public StructuralSectionDraft Draft { get; set; } = new StructuralSectionDraft();

        public StructuralSectionFiberResults Fibers { get; set; } = new StructuralSectionFiberResults();

        public int RebarMaterial1 { get; set; }

        public int RebarMaterial2 { get; set; }

        public double CoverTop { get; set; }

        public double CoverBottom { get; set; }

        public double ReinTopI { get; set; }

        public double ReinTopJ { get; set; }

        public double ReinBottomI { get; set; }

        public double ReinBottomJ { get; set; }

        public int ReinforcementToBeChecked { get; set; }

        public int ReinforcementConfiguration { get; set; }

        public int TiesReinforcement { get; set; }

        public double ClearCover { get; set; }

        public int NumberOfLongitudinalBars2 { get; set; }

        public int NumberOfLongitudinalBars3 { get; set; }

        public int LongitudinalBarSize { get; set; }

        public int CornerBarSize { get; set; }

        public int ConfinementBarSize { get; set; }

        public double ConfinementBarSpacing { get; set; }

        public int NumberConfinementBars2 { get; set; }

        public int NumberConfinementBars3 { get; set; }

        /// <summary>
        /// The facades are built here, not in initializers, because they need the PolygonPoints
        /// instance. Property initializers run before this body, so the list already exists when it
        /// is captured.
        /// </summary>
        public StructuralSection()
        {
            // Each facade gets the shared list plus a getter and a setter lambda. Px reads and
            // writes X on each point, and Py does the same for Y.
            Px = new SectionPolygonCoordinateFacade(PolygonPoints, p => p.X, (p, v) => p.X = v);
            Py = new SectionPolygonCoordinateFacade(PolygonPoints, p => p.Y, (p, v) => p.Y = v);
        }

        /// <summary>
        /// These aliases have no storage of their own. Writing D changes Depth and reading Depth
        /// returns it, so the copy methods, which use only the long names, carry alias values along
        /// automatically.
        /// </summary>
        public double D { get => Depth; set => Depth = value; }
        public double BF { get => FlangeWidth; set => FlangeWidth = value; }
        public double TF { get => FlangeThickness; set => FlangeThickness = value; }
        public double BFB { get => FlangeWidthB; set => FlangeWidthB = value; }
        public double TFB { get => FlangeThicknessB; set => FlangeThicknessB = value; }
        public double TW { get => WebThickness; set => WebThickness = value; }
        public double TWB { get => WebThicknessB; set => WebThicknessB = value; }
        public double A { get => Area; set => Area = value; }
        public double I33 { get => MomentOfInertia33; set => MomentOfInertia33 = value; }
        public double I22 { get => MomentOfInertia22; set => MomentOfInertia22 = value; }
        public double Z33 { get => PlasticModulus33; set => PlasticModulus33 = value; }
        public double Z22 { get => PlasticModulus22; set => PlasticModulus22 = value; }
        public double AS2 { get => ShearArea2; set => ShearArea2 = value; }
        public double AS3 { get => ShearArea3; set => ShearArea3 = value; }
        public double J { get => TorsionalConstant; set => TorsionalConstant = value; }
        public double X { get => CentroidX; set => CentroidX = value; }
        public double Y { get => CentroidY; set => CentroidY = value; }
        public double S33POS { get => SectionModulus33Pos; set => SectionModulus33Pos = value; }
        public double S33NEG { get => SectionModulus33Neg; set => SectionModulus33Neg = value; }
        public double S22POS { get => SectionModulus22Pos; set => SectionModulus22Pos = value; }
        public double S22NEG { get => SectionModulus22Neg; set => SectionModulus22Neg = value; }
        public double R33 { get => RadiusGyration33; set => RadiusGyration33 = value; }
        public double R22 { get => RadiusGyration22; set => RadiusGyration22 = value; }
        public double B { get => Width; set => Width = value; }
        public double HT { get => Height; set => Height = value; }
        public double OD { get => OuterDiameter; set => OuterDiameter = value; }
        public double TDES { get => DesignThickness; set => DesignThickness = value; }
        /// <summary>
        /// Material forwards to the integer MaterialIndex, not to the MaterialName string, and the
        /// two are not kept in step here.
        /// </summary>
        public int Material { get => MaterialIndex; set => MaterialIndex = value; }
        /// <summary>
        /// The lower-case rotationAngle forwards to RotationAngle. RotationAngle, Name, Index,
        /// Type, MaterialName, the point lists and Fibers are outside the field sets copied by the
        /// three methods below, so they keep their current values in every copy.
        /// </summary>
        public double rotationAngle { get => RotationAngle; set => RotationAngle = value; }

        /// <summary>
        /// Takes a snapshot of the live values into Draft and DraftDesigner so they can be edited
        /// without changing the live section. Running it again discards unsaved draft edits,
        /// because every listed draft field is overwritten.
        /// </summary>
        public void CopyLiveToDraft()
        {
            Draft.IsSectionDesigner = IsSectionDesigner;
            Draft.IsLoaded = IsLoaded;
            Draft.Rotated33 = Rotated33;
            Draft.Rotated22 = Rotated22;
            Draft.IncludeRigidZone = IncludeRigidZone;
            Draft.Description = Description;
            Draft.LengthUnits = LengthUnits;
            Draft.Model = Model;
            Draft.Label = Label;
            Draft.EdiStd = EdiStd;
            Draft.Designation = Designation;
            Draft.Depth = Depth;
            Draft.FlangeWidth = FlangeWidth;
            Draft.FlangeThickness = FlangeThickness;
            Draft.FlangeWidthB = FlangeWidthB;
            Draft.FlangeThicknessB = FlangeThicknessB;
            Draft.WebThickness = WebThickness;
            Draft.WebThicknessB = WebThicknessB;
            Draft.Area = Area;
            Draft.MomentOfInertia33 = MomentOfInertia33;
            Draft.PlasticModulus33 = PlasticModulus33;
            Draft.ShearArea3 = ShearArea3;
            Draft.MomentOfInertia22 = MomentOfInertia22;
            Draft.PlasticModulus22 = PlasticModulus22;
            Draft.ShearArea2 = ShearArea2;
            Draft.TorsionalConstant = TorsionalConstant;
            Draft.CentroidX = CentroidX;
            Draft.CentroidY = CentroidY;
            Draft.SectionModulus33Pos = SectionModulus33Pos;
            Draft.SectionModulus33Neg = SectionModulus33Neg;
            Draft.SectionModulus22Pos = SectionModulus22Pos;
            Draft.SectionModulus22Neg = SectionModulus22Neg;
            Draft.RadiusGyration33 = RadiusGyration33;
            Draft.RadiusGyration22 = RadiusGyration22;
            Draft.Width = Width;
            Draft.Height = Height;
            Draft.OuterDiameter = OuterDiameter;
            Draft.DesignThickness = DesignThickness;
            Draft.MaterialIndex = MaterialIndex;
            // When Modifiers is null, each draft factor falls back to 1. For example, with
            // Modifiers = null, Draft.ModifiersArea and ModifiersWeight both become 1. With
            // Modifiers.Area = 0.35, ModifiersArea becomes 0.35.
            Draft.ModifiersArea = Modifiers?.Area ?? 1;
            Draft.ModifiersShear2 = Modifiers?.Shear2 ?? 1;
            Draft.ModifiersShear3 = Modifiers?.Shear3 ?? 1;
            Draft.ModifiersTorsional = Modifiers?.Torsional ?? 1;
            Draft.ModifiersI2 = Modifiers?.I2 ?? 1;
            Draft.ModifiersI3 = Modifiers?.I3 ?? 1;
            Draft.ModifiersMass = Modifiers?.Mass ?? 1;
            Draft.ModifiersWeight = Modifiers?.Weight ?? 1;
            Draft.DesignType = DesignType;
            Draft.RebarMaterial1 = RebarMaterial1;
            Draft.RebarMaterial2 = RebarMaterial2;
            Draft.CoverTop = CoverTop;
            Draft.CoverBottom = CoverBottom;
            Draft.ReinTopI = ReinTopI;
            Draft.ReinTopJ = ReinTopJ;
            Draft.ReinBottomI = ReinBottomI;
            Draft.ReinBottomJ = ReinBottomJ;
            Draft.ReinforcementToBeChecked = ReinforcementToBeChecked;
            Draft.ReinforcementConfiguration = ReinforcementConfiguration;
            Draft.TiesReinforcement = TiesReinforcement;
            Draft.ClearCover = ClearCover;
            Draft.NumberOfLongitudinalBars2 = NumberOfLongitudinalBars2;
            Draft.NumberOfLongitudinalBars3 = NumberOfLongitudinalBars3;
            Draft.LongitudinalBarSize = LongitudinalBarSize;
            Draft.CornerBarSize = CornerBarSize;
            Draft.ConfinementBarSize = ConfinementBarSize;
            Draft.ConfinementBarSpacing = ConfinementBarSpacing;
            Draft.NumberConfinementBars2 = NumberConfinementBars2;
            Draft.NumberConfinementBars3 = NumberConfinementBars3;
            // The designer data comes last and is filled into the existing DraftDesigner from
            // Designer. Draft and DraftDesigner therefore describe the same moment only after this
            // line has run.
            DraftDesigner.CopyFrom(Designer);
        }

        /// <summary>
        /// Commits the draft to the live section field by field. It is the reverse of
        /// CopyLiveToDraft over the same set of values. The only difference is the modifier
        /// factors, which are written only when a live Modifiers object exists.
        /// </summary>
        public void CopyDraftToLive()
        {
            IsSectionDesigner = Draft.IsSectionDesigner;
            IsLoaded = Draft.IsLoaded;
            Rotated33 = Draft.Rotated33;
            Rotated22 = Draft.Rotated22;
            IncludeRigidZone = Draft.IncludeRigidZone;
            Description = Draft.Description;
            LengthUnits = Draft.LengthUnits;
            Model = Draft.Model;
            // Label goes through its setter, so a commit also sets Name to the draft label, and a
            // null draft label becomes "".
            Label = Draft.Label;
            EdiStd = Draft.EdiStd;
            Designation = Draft.Designation;
            Depth = Draft.Depth;
            FlangeWidth = Draft.FlangeWidth;
            FlangeThickness = Draft.FlangeThickness;
            FlangeWidthB = Draft.FlangeWidthB;
            FlangeThicknessB = Draft.FlangeThicknessB;
            WebThickness = Draft.WebThickness;
            WebThicknessB = Draft.WebThicknessB;
            Area = Draft.Area;
            MomentOfInertia33 = Draft.MomentOfInertia33;
            PlasticModulus33 = Draft.PlasticModulus33;
            ShearArea3 = Draft.ShearArea3;
            MomentOfInertia22 = Draft.MomentOfInertia22;
            PlasticModulus22 = Draft.PlasticModulus22;
            ShearArea2 = Draft.ShearArea2;
            TorsionalConstant = Draft.TorsionalConstant;
            CentroidX = Draft.CentroidX;
            CentroidY = Draft.CentroidY;
            SectionModulus33Pos = Draft.SectionModulus33Pos;
            SectionModulus33Neg = Draft.SectionModulus33Neg;
            SectionModulus22Pos = Draft.SectionModulus22Pos;
            SectionModulus22Neg = Draft.SectionModulus22Neg;
            RadiusGyration33 = Draft.RadiusGyration33;
            RadiusGyration22 = Draft.RadiusGyration22;
            Width = Draft.Width;
            Height = Draft.Height;
            OuterDiameter = Draft.OuterDiameter;
            DesignThickness = Draft.DesignThickness;
            MaterialIndex = Draft.MaterialIndex;
            // Modifiers is not recreated when it is null. In that case the eight draft factors are
            // dropped, and the section keeps a null Modifiers after the commit.
            if (Modifiers != null)
            {
                Modifiers.Area = Draft.ModifiersArea;
                Modifiers.Shear2 = Draft.ModifiersShear2;
                Modifiers.Shear3 = Draft.ModifiersShear3;
                Modifiers.Torsional = Draft.ModifiersTorsional;
                Modifiers.I2 = Draft.ModifiersI2;
                Modifiers.I3 = Draft.ModifiersI3;
                Modifiers.Mass = Draft.ModifiersMass;
                Modifiers.Weight = Draft.ModifiersWeight;
            }
            DesignType = Draft.DesignType;
            RebarMaterial1 = Draft.RebarMaterial1;
            RebarMaterial2 = Draft.RebarMaterial2;
            CoverTop = Draft.CoverTop;
            CoverBottom = Draft.CoverBottom;
            ReinTopI = Draft.ReinTopI;
            ReinTopJ = Draft.ReinTopJ;
            ReinBottomI = Draft.ReinBottomI;
            ReinBottomJ = Draft.ReinBottomJ;
            ReinforcementToBeChecked = Draft.ReinforcementToBeChecked;
            ReinforcementConfiguration = Draft.ReinforcementConfiguration;
            TiesReinforcement = Draft.TiesReinforcement;
            ClearCover = Draft.ClearCover;
            NumberOfLongitudinalBars2 = Draft.NumberOfLongitudinalBars2;
            NumberOfLongitudinalBars3 = Draft.NumberOfLongitudinalBars3;
            LongitudinalBarSize = Draft.LongitudinalBarSize;
            CornerBarSize = Draft.CornerBarSize;
            ConfinementBarSize = Draft.ConfinementBarSize;
            ConfinementBarSpacing = Draft.ConfinementBarSpacing;
            NumberConfinementBars2 = Draft.NumberConfinementBars2;
            NumberConfinementBars3 = Draft.NumberConfinementBars3;
            // Live designer data is refreshed from DraftDesigner last. The field copies above and
            // this step together make the live section match the draft.
            Designer.CopyFrom(DraftDesigner);
        }

        /// <summary>
        /// Copies another section's draft, not its live values, into this section's draft,
        /// including its designer draft. Live values on both sections are left unchanged, so a
        /// later CopyDraftToLive is what makes the copied values live here. A null argument returns
        /// without changing anything.
        /// </summary>
        public void CopyDraftFrom(StructuralSection other)
        {
            if (other == null) return;
            Draft.IsSectionDesigner = other.Draft.IsSectionDesigner;
            Draft.IsLoaded = other.Draft.IsLoaded;
            Draft.Rotated33 = other.Draft.Rotated33;
            Draft.Rotated22 = other.Draft.Rotated22;
            Draft.IncludeRigidZone = other.Draft.IncludeRigidZone;
            Draft.Description = other.Draft.Description;
            Draft.LengthUnits = other.Draft.LengthUnits;
            Draft.Model = other.Draft.Model;
            Draft.Label = other.Draft.Label;
            Draft.EdiStd = other.Draft.EdiStd;
            Draft.Designation = other.Draft.Designation;
            Draft.Depth = other.Draft.Depth;
            Draft.FlangeWidth = other.Draft.FlangeWidth;
            Draft.FlangeThickness = other.Draft.FlangeThickness;
            Draft.FlangeWidthB = other.Draft.FlangeWidthB;
            Draft.FlangeThicknessB = other.Draft.FlangeThicknessB;
            Draft.WebThickness = other.Draft.WebThickness;
            Draft.WebThicknessB = other.Draft.WebThicknessB;
            Draft.Area = other.Draft.Area;
            Draft.MomentOfInertia33 = other.Draft.MomentOfInertia33;
            Draft.PlasticModulus33 = other.Draft.PlasticModulus33;
            Draft.ShearArea3 = other.Draft.ShearArea3;
            Draft.MomentOfInertia22 = other.Draft.MomentOfInertia22;
            Draft.PlasticModulus22 = other.Draft.PlasticModulus22;
            Draft.ShearArea2 = other.Draft.ShearArea2;
            Draft.TorsionalConstant = other.Draft.TorsionalConstant;
            Draft.CentroidX = other.Draft.CentroidX;
            Draft.CentroidY = other.Draft.CentroidY;
            Draft.SectionModulus33Pos = other.Draft.SectionModulus33Pos;
            Draft.SectionModulus33Neg = other.Draft.SectionModulus33Neg;
            Draft.SectionModulus22Pos = other.Draft.SectionModulus22Pos;
            Draft.SectionModulus22Neg = other.Draft.SectionModulus22Neg;
            Draft.RadiusGyration33 = other.Draft.RadiusGyration33;
            Draft.RadiusGyration22 = other.Draft.RadiusGyration22;
            Draft.Width = other.Draft.Width;
            Draft.Height = other.Draft.Height;
            Draft.OuterDiameter = other.Draft.OuterDiameter;
            Draft.DesignThickness = other.Draft.DesignThickness;
            Draft.MaterialIndex = other.Draft.MaterialIndex;
            // The modifier factors are copied as plain numbers with no fallback to 1, because here
            // both ends are flat draft fields and not a possibly null Modifiers object.
            Draft.ModifiersArea = other.Draft.ModifiersArea;
            Draft.ModifiersShear2 = other.Draft.ModifiersShear2;
            Draft.ModifiersShear3 = other.Draft.ModifiersShear3;
            Draft.ModifiersTorsional = other.Draft.ModifiersTorsional;
            Draft.ModifiersI2 = other.Draft.ModifiersI2;
            Draft.ModifiersI3 = other.Draft.ModifiersI3;
            Draft.ModifiersMass = other.Draft.ModifiersMass;
            Draft.ModifiersWeight = other.Draft.ModifiersWeight;
            Draft.DesignType = other.Draft.DesignType;
            Draft.RebarMaterial1 = other.Draft.RebarMaterial1;
            Draft.RebarMaterial2 = other.Draft.RebarMaterial2;
            Draft.CoverTop = other.Draft.CoverTop;
            Draft.CoverBottom = other.Draft.CoverBottom;
            Draft.ReinTopI = other.Draft.ReinTopI;
            Draft.ReinTopJ = other.Draft.ReinTopJ;
            Draft.ReinBottomI = other.Draft.ReinBottomI;
            Draft.ReinBottomJ = other.Draft.ReinBottomJ;
            Draft.ReinforcementToBeChecked = other.Draft.ReinforcementToBeChecked;
            Draft.ReinforcementConfiguration = other.Draft.ReinforcementConfiguration;
            Draft.TiesReinforcement = other.Draft.TiesReinforcement;
            Draft.ClearCover = other.Draft.ClearCover;
            Draft.NumberOfLongitudinalBars2 = other.Draft.NumberOfLongitudinalBars2;
            Draft.NumberOfLongitudinalBars3 = other.Draft.NumberOfLongitudinalBars3;
            Draft.LongitudinalBarSize = other.Draft.LongitudinalBarSize;
            Draft.CornerBarSize = other.Draft.CornerBarSize;
            Draft.ConfinementBarSize = other.Draft.ConfinementBarSize;
            Draft.ConfinementBarSpacing = other.Draft.ConfinementBarSpacing;
            Draft.NumberConfinementBars2 = other.Draft.NumberConfinementBars2;
            Draft.NumberConfinementBars3 = other.Draft.NumberConfinementBars3;
            // The other section's DraftDesigner is filled into this section's existing
            // DraftDesigner. The two sections keep separate designer objects unless CopyFrom
            // itself shares inner data.
            DraftDesigner.CopyFrom(other.DraftDesigner);
        }
    }

    /// <summary>
    /// One reinforcing bar: its X and Y position, a Diameter, integer flags and codes, and a
    /// Material index. This class does not check the values or give meaning to the flags.
    /// </summary>
    public class StructuralSectionDesignerBar
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Diameter { get; set; }
        public int InLine { get; set; }
        public int InED { get; set; }
        public int InREC { get; set; }
        public int InCircle { get; set; }
        public int Type { get; set; }
        public int Corner { get; set; }
        public int Material { get; set; }
    }

    /// <summary>
    /// A rectangular bar layout region: its Width and Height, its centre point, the edges that
    /// bound it, tie settings and a Material index. The three InXxxShape integers are stored as
    /// given, with no checks between them.
    /// </summary>
    public class StructuralSectionDesignerRecBar
    {
        public int InRecShape { get; set; }
        public int InFlangedWallShape { get; set; }
        public int InTeeShape { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        /// <summary>
        /// Edges is get-only and created with the object. Callers change its contents but cannot
        /// replace or null the list, so reading it never needs a null check.
        /// </summary>
        public List<StructuralSectionDesignerEdge> Edges { get; } = new List<StructuralSectionDesignerEdge>();
        public int TieDiameter { get; set; }
        public double TieSpacing { get; set; }
        public int Material { get; set; }
    }
}
