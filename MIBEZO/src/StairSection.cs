/*
 * Static facades over a shared structural model store and analysis settings. StairSection,
 * JointPlan, JointSEC and GroupsElements each expose a count whose setter clamps negatives to
 * zero, trims the matching model list and passes the count on to a store-access helper. Per-item
 * fields are reached through wrapper objects built from getter and setter lambdas. MassSource,
 * PushOver and Pdelta forward every property to a settings object fetched from
 * AnalysisSettingsStoreAccess on each access, and each setter calls MarkDirty after assigning. The
 * remaining classes are plain field bags with fixed-length arrays for reinforcement bars and
 * section shapes.
 */
using MIBEZO.Classes; using MIBEZO.Core.Model;

namespace MIBEZO
{
    class StairSection
    {
        /// <summary>
        /// Backing value for Number; the getter overwrites it with the live StairSections count on
        /// every read, so it only mirrors the store.
        /// </summary>
        private static int _number;

        public static int Numberd;

        public static int Selected;
        
        public static int SelectedToDraw;
        public static int StepNumberToDraw;
        public static double WidthToDraw;
        /// <summary>
        /// Holds a pick code; PickPointLabel and GetWidthExtents read 1 as left, 2 as right and any
        /// other value as center.
        /// </summary>
        public static int PickPointToDraw;

        /// <summary>
        /// Reading returns the current StairSections count, not the last assigned value. Writing
        /// clamps, trims the list to that size, then hands the count to StairSectionStoreAccess.
        /// </summary>
        public static int Number
        {
            get
            {
                _number = StructuralModelStore.Instance.Model.StairSections.Count;
                return _number;
            }
            set
            {
                // Negative input is stored as 0, so -3 behaves like 0.
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.StairSections;
                while (list.Count > _number) list.RemoveAt(list.Count);
                // Called for every clamped count, including zero; JointPlan and JointSEC call
                // Clear for zero instead.
                StairSectionStoreAccess.EnsureCapacity(_number);
            }
        }

        /// <summary>
        /// Label text is chosen from Myglobals.TheLanguage on each read: 1 gives Arabic, 2 gives
        /// Russian and any other value gives English. A language change therefore shows up without
        /// a refresh.
        /// </summary>
        public static string PickCenterLabel => Myglobals.TheLanguage == 1 ? "من المنتصف" : Myglobals.TheLanguage == 2 ? "По центру" : "Center";
        public static string PickLeftLabel => Myglobals.TheLanguage == 1 ? "من اليسار" : Myglobals.TheLanguage == 2 ? "Слева" : "Left";
        public static string PickRightLabel => Myglobals.TheLanguage == 1 ? "من اليمين" : Myglobals.TheLanguage == 2 ? "Справа" : "Right";

        /// <summary>
        /// Maps a pick code to its label in the current language. Codes 0, negative or above 2 all
        /// fall through to the center label.
        /// </summary>
        public static string PickPointLabel(int pick)
        {
            if (pick == 1) return PickLeftLabel;
            if (pick == 2) return PickRightLabel;
            return PickCenterLabel;
        }

        /// <summary>
        /// Inverse of PickPointLabel, returning 1 for left, 2 for right and 0 for center. Null or
        /// blank input returns 0, and so does any text that matches nothing.
        /// </summary>
        public static int ParsePickPointLabel(string label)
        {
            if (string.IsNullOrWhiteSpace(label)) return 0;
            // Besides an exact match with the current label, case-insensitive substring checks in
            // all three languages let a label written in another language still parse. The Russian
            // stems also match inside "Слева" and "Справа". Left is tested before right, so text
            // containing both keywords gives 1.
            if (label == PickLeftLabel || label.IndexOf("يسار", System.StringComparison.OrdinalIgnoreCase) >= 0 || label.IndexOf("left", System.StringComparison.OrdinalIgnoreCase) >= 0 || label.IndexOf("лев", System.StringComparison.OrdinalIgnoreCase) >= 0) return 1;
            if (label == PickRightLabel || label.IndexOf("يمين", System.StringComparison.OrdinalIgnoreCase) >= 0 || label.IndexOf("right", System.StringComparison.OrdinalIgnoreCase) >= 0 || label.IndexOf("прав", System.StringComparison.OrdinalIgnoreCase) >= 0) return 2;
            return 0;
        }

        /// <summary>Center = half each side; left/right = full width on one side.</summary>
        public static void GetWidthExtents(double width, int pickPoint, out double posExtent, out double negExtent)
        {
            // A negative width is clamped so neither extent is ever negative. For width 2.4, pick
            // 1 gives pos 2.4 and neg 0, pick 2 gives pos 0 and neg 2.4, and any other pick gives
            // 1.2 and 1.2.
            if (width < 0) width = 0;
            if (pickPoint == 1)
            {
                posExtent = width;
                negExtent = 0;
            }
            else if (pickPoint == 2)
            {
                posExtent = 0;
                negExtent = width;
            }
            else
            {
                posExtent = width * 0.5;
                negExtent = width * 0.5;
            }
        }
    }

    /// <summary>
    /// Adds no members, so it behaves exactly like StructuralStairElement under this name.
    /// </summary>
    public class StairElements : StructuralStairElement
    {
    }

    /// <summary>
    /// Count and per-point accessors over the model's JointPlanPoints list.
    /// </summary>
    class JointPlan
    {
        private static int _number;

        /// <summary>
        /// Unlike StairSection.Number, the getter returns the cached _number rather than the list
        /// count. The two can differ if the list is changed elsewhere.
        /// </summary>
        public static int Number
        {
            get => _number;
            set
            {
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.JointPlanPoints;
                while (list.Count > _number) list.RemoveAt(list.Count);
                // A positive count goes to EnsureCapacity; zero goes to JointPlanStoreAccess.Clear
                // instead.
                if (_number > 0) JointPlanStoreAccess.EnsureCapacity(_number);
                else JointPlanStoreAccess.Clear();
            }
        }

        /// <summary>
        /// Each wrapper gets a lambda to read one field of a plan point and a lambda to write it.
        /// The int and double wrapper types match the field types.
        /// </summary>
        public static readonly JointPlanInt1D X2d =
            new JointPlanInt1D(p => p.X2d, (p, v) => p.X2d = v);
        public static readonly JointPlanInt1D Y2d =
            new JointPlanInt1D(p => p.Y2d, (p, v) => p.Y2d = v);
        public static readonly JointPlanDouble1D XReal =
            new JointPlanDouble1D(p => p.XReal, (p, v) => p.XReal = v);
        public static readonly JointPlanDouble1D YReal =
            new JointPlanDouble1D(p => p.YReal, (p, v) => p.YReal = v);
        public static readonly JointPlanDouble1D ZReal =
            new JointPlanDouble1D(p => p.ZReal, (p, v) => p.ZReal = v);
    }

    /// <summary>
    /// Same count-and-accessor pattern as JointPlan, over the model's JointSecPoints list; Show is
    /// a plain static with no store link.
    /// </summary>
    class JointSEC
    {
        public static int Show;
        private static int _number;

        /// <summary>
        /// The getter returns the cached value, and only a positive count reaches EnsureCapacity;
        /// zero calls Clear.
        /// </summary>
        public static int Number
        {
            get => _number;
            set
            {
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.JointSecPoints;
                while (list.Count > _number) list.RemoveAt(list.Count);
                if (_number > 0) JointSecStoreAccess.EnsureCapacity(_number);
                else JointSecStoreAccess.Clear();
            }
        }

        public static readonly JointSecInt1D Frame =
            new JointSecInt1D(p => p.Frame, (p, v) => p.Frame = v);
        public static readonly JointSecInt1D X2d =
            new JointSecInt1D(p => p.X2d, (p, v) => p.X2d = v);
        public static readonly JointSecInt1D Y2d =
            new JointSecInt1D(p => p.Y2d, (p, v) => p.Y2d = v);
        public static readonly JointSecInt1D X3d =
            new JointSecInt1D(p => p.X3d, (p, v) => p.X3d = v);
        public static readonly JointSecInt1D Y3d =
            new JointSecInt1D(p => p.Y3d, (p, v) => p.Y3d = v);
        public static readonly JointSecDouble1D XReal =
            new JointSecDouble1D(p => p.XReal, (p, v) => p.XReal = v);
        public static readonly JointSecDouble1D YReal =
            new JointSecDouble1D(p => p.YReal, (p, v) => p.YReal = v);
        public static readonly JointSecDouble1D ZReal =
            new JointSecDouble1D(p => p.ZReal, (p, v) => p.ZReal = v);
        /// <summary>
        /// Xelev and Yelev are float fields, so they use the float wrapper type.
        /// </summary>
        public static readonly JointSecFloat1D Xelev =
            new JointSecFloat1D(p => p.Xelev, (p, v) => p.Xelev = v);
        public static readonly JointSecFloat1D Yelev =
            new JointSecFloat1D(p => p.Yelev, (p, v) => p.Yelev = v);
    }

    /// <summary>
    /// Mass-source settings exposed as static properties that write through to the analysis
    /// settings store.
    /// </summary>
    class MassSource
    {
        /// <summary>
        /// Evaluated on every use, so if the store replaces its settings object, later reads and
        /// writes reach the new one.
        /// </summary>
        private static StructuralMassSourceSettings S =>
            AnalysisSettingsStoreAccess.MassSourceSettings;

        public static string Name
        {
            get => S.Name;
            // Assigns without range checks, then marks the settings dirty; every setter below
            // follows this order.
            set { S.Name = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int Number
        {
            get => S.Number;
            set { S.Number = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int Default
        {
            get => S.Default;
            set { S.Default = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int ElementSelfMass
        {
            get => S.ElementSelfMass;
            set { S.ElementSelfMass = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int AdditionalMass
        {
            get => S.AdditionalMass;
            set { S.AdditionalMass = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int SpecifiedLoadPatterns
        {
            get => S.SpecifiedLoadPatterns;
            set { S.SpecifiedLoadPatterns = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int IncludeLateral
        {
            get => S.IncludeLateral;
            set { S.IncludeLateral = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int IncludeVertical
        {
            get => S.IncludeVertical;
            set { S.IncludeVertical = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int LumpLateral
        {
            get => S.LumpLateral;
            set { S.LumpLateral = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int PatternsNumber
        {
            get => S.PatternsNumber;
            set { S.PatternsNumber = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }

        /// <summary>
        /// The facades receive a lambda that fetches the member from the current settings object,
        /// not a fixed reference. They therefore follow a replaced settings object the same way S
        /// does.
        /// </summary>
        public static readonly AnalysisSettingsScaleFacade ScaleFactor =
            new AnalysisSettingsScaleFacade(() => S.ScaleFactor);
        public static readonly AnalysisSettingsNameFacade LoadName =
            new AnalysisSettingsNameFacade(() => S.LoadName);
    }

    /// <summary>
    /// Pushover settings exposed as static properties, each forwarding to
    /// AnalysisSettingsStoreAccess.PushOverSettings and marking the store dirty on write.
    /// </summary>
    class PushOver
    {
        private static StructuralPushOverSettings S =>
            AnalysisSettingsStoreAccess.PushOverSettings;

        /// <summary>
        /// No setter in this class validates its input; zero or negative values are stored as
        /// given.
        /// </summary>
        public static int Steps
        {
            get => S.Steps;
            set { S.Steps = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int Do
        {
            get => S.Do;
            set { S.Do = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int LoadPattern
        {
            get => S.LoadPattern;
            set { S.LoadPattern = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int MaxIteration
        {
            get => S.MaxIteration;
            set { S.MaxIteration = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int MaxIterationMp
        {
            get => S.MaxIterationMp;
            set { S.MaxIterationMp = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static double MaxDisplacement
        {
            get => S.MaxDisplacement;
            set { S.MaxDisplacement = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int DisplacementDir
        {
            get => S.DisplacementDir;
            set { S.DisplacementDir = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int ControlJoint
        {
            get => S.ControlJoint;
            set { S.ControlJoint = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int ControlType
        {
            get => S.ControlType;
            set { S.ControlType = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int PatternMode
        {
            get => S.PatternMode;
            set { S.PatternMode = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static double TargetSa
        {
            get => S.TargetSa;
            set { S.TargetSa = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int ResultsSavedMode
        {
            get => S.ResultsSavedMode;
            set { S.ResultsSavedMode = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int MinSavedStates
        {
            get => S.MinSavedStates;
            set { S.MinSavedStates = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int MaxSavedStates
        {
            get => S.MaxSavedStates;
            set { S.MaxSavedStates = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int SavePositiveDispOnly
        {
            get => S.SavePositiveDispOnly;
            set { S.SavePositiveDispOnly = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int AutoSoftHinges
        {
            get => S.AutoSoftHinges;
            set { S.AutoSoftHinges = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int SubdivideAtHinges
        {
            get => S.SubdivideAtHinges;
            set { S.SubdivideAtHinges = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int DefaultAutoHingeTable
        {
            get => S.DefaultAutoHingeTable;
            set { S.DefaultAutoHingeTable = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int DefaultDropAfterE
        {
            get => S.DefaultDropAfterE;
            set { S.DefaultDropAfterE = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static double MpAccuracy
        {
            get => S.MpAccuracy;
            set { S.MpAccuracy = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static double IncreacementFactor
        {
            get => S.IncreacementFactor;
            set { S.IncreacementFactor = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int NumberRow
        {
            get => S.NumberRow;
            set { S.NumberRow = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }

        /// <summary>
        /// Same lambda-backed facades as MassSource, bound to the pushover settings object.
        /// </summary>
        public static readonly AnalysisSettingsScaleFacade ScaleFactor =
            new AnalysisSettingsScaleFacade(() => S.ScaleFactor);
        public static readonly AnalysisSettingsNameFacade LoadName =
            new AnalysisSettingsNameFacade(() => S.LoadName);
    }

    /// <summary>
    /// P-delta settings facade built the same way: forward to PDeltaSettings, then MarkDirty on
    /// write.
    /// </summary>
    class Pdelta
    {
        private static StructuralPDeltaSettings S =>
            AnalysisSettingsStoreAccess.PDeltaSettings;

        public static int Do
        {
            get => S.Do;
            set { S.Do = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static double Tolerance
        {
            get => S.Tolerance;
            set { S.Tolerance = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }
        public static int NumberRow
        {
            get => S.NumberRow;
            set { S.NumberRow = value; AnalysisSettingsStoreAccess.MarkDirty(); }
        }

        /// <summary>
        /// Lambda-backed facades, so they follow whichever PDeltaSettings object the store holds at
        /// the time of use.
        /// </summary>
        public static readonly AnalysisSettingsScaleFacade ScaleFactor =
            new AnalysisSettingsScaleFacade(() => S.ScaleFactor);
        public static readonly AnalysisSettingsNameFacade LoadName =
            new AnalysisSettingsNameFacade(() => S.LoadName);
    }

    /// <summary>
    /// Plain static fields with no link to the model store; Selected starts null until some code
    /// assigns an array.
    /// </summary>
    class Groups
    {
        public static int Number;
        public static int SelectByGroups;
        public static int[] Selected;
    }
    /// <summary>
    /// Count and per-group accessors over the model's Groups list.
    /// </summary>
    class GroupsElements
    {
        private static int _number;

        /// <summary>
        /// Like StairSection.Number, reading returns the live Groups count. Writing clamps
        /// negatives to 0, trims the list and passes the count to GroupStoreAccess even when it is
        /// zero.
        /// </summary>
        public static int Number
        {
            get
            {
                _number = StructuralModelStore.Instance.Model.Groups.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;
                var list = StructuralModelStore.Instance.Model.Groups;
                while (list.Count > _number) list.RemoveAt(list.Count);
                GroupStoreAccess.EnsureCapacity(_number);
            }
        }

        /// <summary>
        /// Name is built only from the per-group getter and setter lambdas.
        /// </summary>
        public static readonly GroupString1D Name =
            new GroupString1D(g => g.Name, (g, v) => g.Name = v);
        /// <summary>
        /// Each color wrapper takes a second getter and setter pair bound to
        /// GroupStoreAccess.GroupZeroColorR/G/B. That value is held in the store-access class
        /// rather than in a Groups list item.
        /// </summary>
        public static readonly GroupInt1D ColorR =
            new GroupInt1D(g => g.ColorR, (g, v) => g.ColorR = v,
                           () => GroupStoreAccess.GroupZeroColorR, v => GroupStoreAccess.GroupZeroColorR = v);
        public static readonly GroupInt1D ColorG =
            new GroupInt1D(g => g.ColorG, (g, v) => g.ColorG = v,
                           () => GroupStoreAccess.GroupZeroColorG, v => GroupStoreAccess.GroupZeroColorG = v);
        public static readonly GroupInt1D ColorB =
            new GroupInt1D(g => g.ColorB, (g, v) => g.ColorB = v,
                           () => GroupStoreAccess.GroupZeroColorB, v => GroupStoreAccess.GroupZeroColorB = v);
    }

    /// <summary>
    /// Field bag for a straight run of bars. Double coordinates ending in R sit next to float
    /// coordinates ending in 2D.
    /// </summary>
    public class LineBarsG
    {
        public int HasEndBars; public double X1R; public double Y1R; public double Z1R; public double X2R; public double Y2R; public double Z2R;
        public double ZR; public double DR; public double Distance; public int BarsNumbers; public float X12D; public float Y12D; public float X22D;
        public float Y22D; public int Selected; public float Scale;
    }
    /// <summary>
    /// Field bag for a multi-segment bar layout. Each instance allocates its own arrays: the point,
    /// corner and ED coordinate arrays have 50 slots, and EDBarsNumbers, EDDR, EDSelected,
    /// EDDistance and CORDR have 5. An index past those bounds throws IndexOutOfRangeException.
    /// </summary>
    public class MultiLineBarsG
    {
        public float Scale; public float RotationAngle; public int IsMain; public int Type; public int InRecShape; public int InFlangedWallShape;
        public int AnyOneInFlanged; public int InTeeShape; public int AnyOneInTee; public double Width; public double Height; public double CenterX;
        public double CenterY; public double CenterZ; public double ZR; public float CenterX2D; public float CenterY2D; public int PointNumbers;
        public int AnyPoint; public double StartL; public double StartAngle; public int StartDIR; public double EndL; public double EndAngle; public int EndDIR;
        /// <summary>
        /// Array lengths are fixed at construction; PointNumbers is a separate field and nothing
        /// here ties it to the 50-slot limit.
        /// </summary>
        public double TIEDR; public float TIED2D; public double[] PointXR = new double[50];
        public double[] PointYR = new double[50]; public double[] PointZR = new double[50]; public float[] PointX2D = new float[50]; public float[] PointY2D = new float[50];
        public int[] PointSide = new int[50]; public double[] PointOffset = new double[50]; public double[] CornerDR = new double[50]; public double[] CornerXR = new double[50];
        public double[] CornerYR = new double[50]; public double[] CornerZR = new double[50]; public float[] CornerX2D = new float[50]; public float[] CornerY2D = new float[50];
        public float[] CornerAngle1 = new float[50]; public float[] CornerAngle2 = new float[50]; public double[] EDX1R = new double[50]; public double[] EDY1R = new double[50]; public double[] EDZ1R = new double[50];
        public double[] EDX2R = new double[50]; public double[] EDY2R = new double[50]; public double[] EDZ2R = new double[50]; public float[] EDX12D = new float[50]; public float[] EDY12D = new float[50];
        public float[] EDX22D = new float[50]; public float[] EDY22D = new float[50]; public int[] EDBarsNumbers = new int[5]; public double[] EDDR = new double[5]; public int[] EDSelected = new int[5]; public double[] EDDistance = new double[5]; public double[] CORDR = new double[5];
    }
    /// <summary>
    /// Field bag for bars laid on a circle, with 34 slots per point and angle array allocated per
    /// instance.
    /// </summary>
    public class CircleLineBarsG
    {
        public int InCircleShape; public double Diameter; public double CenterX; public double CenterY; public double ZR; public float CenterX2D; public float CenterY2D;
        public int BarsNumbers; public double DR; public double D2D; public int Selected; public double TIEDR; public float TIED2D; public float Scale;
        public double[] PointXR = new double[34]; public double[] PointYR = new double[34]; public float[] PointX2D = new float[34]; public float[] PointY2D = new float[34]; public double[] Angle = new double[34];
    }
    /// <summary>
    /// Field bag for a circular section outline, using the same 34-slot point and angle arrays as
    /// CircleLineBarsG.
    /// </summary>
    public class CircleShapesG
    {
        public int ApplyedToCircleBars; public double Diameter; public double CenterX; public double CenterY; public float CenterX2D; public float CenterY2D;
        public int Selected; public double CoverR; public int HasReinforcment; public float Scale;
        public double[] PointXR = new double[34]; public double[] PointYR = new double[34]; public float[] PointX2D = new float[34]; public float[] PointY2D = new float[34]; public double[] Angle = new double[34];
    }
    /// <summary>
    /// Field bag for a tee section. Outline points live in 9-slot arrays and ApplyedToRecBars has 4
    /// slots, all allocated per instance.
    /// </summary>
    public class TeeShapesG
    {
        public float Scale; public float RotationAngle; public int HasReinforcment; public double CenterX; public double CenterY; public float CenterX2D; public float CenterY2D;
        public double Height; public double WebThickness; public double FlangWidth; public double FlangThickness; public int Selected; public double ED1CoverR;
        public double ED2CoverR; public double ED3CoverR; public double ED4CoverR; public double ED1cCoverR; public double ED2cCoverR; public double ED3cCoverR; public double ED4cCoverR; public int[] ApplyedToRecBars = new int[4];
        public double[] PointXReal = new double[9]; public double[] PointYReal = new double[9]; public float[] PointX2D = new float[9]; public float[] PointY2D = new float[9];
    }
}
