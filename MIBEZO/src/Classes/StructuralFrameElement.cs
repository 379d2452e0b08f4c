/*
 * Computes section shear areas and holds the data for one frame member. FrameSectionEffectiveShear
 * gives AS2 and AS3 for rectangle, wide-flange, box and solid circle shapes from closed-form
 * factors. For angle, tee and channel shapes it integrates over thin strips, where each shape
 * supplies a breadth function along with its own inertia and centroid. StructuralFrameElement
 * keeps load, hinge and grouping data in fixed arrays and lists. It also exposes many legacy-named
 * properties that forward either to its own plain properties or to sub-objects such as modifiers,
 * releases, end offsets, mesh options and the render cache, and it recreates any of those
 * sub-objects that has been set to null.
 */
using System.Collections.Generic;
using System.Linq;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    internal static class FrameSectionEffectiveShear
    {
        /// <summary>
        /// Number of equal strips that IntegrateAs cuts a depth or width into. Each call allocates
        /// four arrays of about this length, and a larger value refines the strip-midpoint sums at
        /// a proportional cost.
        /// </summary>
        private const int StripCount = 2000;

        public static void Rectangle(double D, double B, out double AS2, out double AS3)
        {
            // Uses the 5/6 factor in both directions, so D = 0.6 and B = 0.3 give 0.18 × 5/6 =
            // 0.15 for both AS2 and AS3.
            double as2 = D * B * 5.0 / 6.0;
            AS2 = as2;
            AS3 = as2;
        }

        public static void WideFlange(double D, double BF, double TF, double TW, double BFB, double TFB, out double AS2, out double AS3)
        {
            // AS2 counts the full depth D times TW, so the flange thickness inside that height is
            // included. AS3 takes 5/6 of the combined flange areas BF·TF + BFB·TFB, and the web
            // adds nothing to it.
            AS2 = D * TW;
            AS3 = (5.0 / 6.0) * (BF * TF + BFB * TFB);
        }

        public static void Box(double D, double B, double TF, double TW, out double AS2, out double AS3)
        {
            // Two webs carry AS2 and two flanges carry AS3, each taken over the full D or B with
            // no reduction factor. For example, D = 0.4 and TW = 0.01 give AS2 = 0.008.
            AS2 = 2.0 * D * TW;
            AS3 = 2.0 * B * TF;
        }

        public static void SolidCircle(double area, out double AS2, out double AS3)
        {
            // Takes 0.9 of the gross area supplied by the caller in both directions, so an area of
            // 0.1 yields 0.09.
            double shearArea = 0.9 * area;
            AS2 = shearArea;
            AS3 = shearArea;
        }

        public static void Angle(double D, double B, double TF, double TW, double TWB, double I33, double I22, double Xc, double Yc, out double AS2, out double AS3)
        {
            // I33, I22, Xc and Yc come from the caller and must be measured from the same origin
            // used here, which is zero at the edge where each integration starts. Each strip's
            // lever arm is its coordinate minus that centroid.
            AS2 = IntegrateAs(I33, Yc, 0.0, D, y => AngleWidthAtY(y, D, B, TF, TW, TWB));
            // tVert is the mean of TW and TWB, so a possibly tapered leg is treated as one uniform
            // band of full depth D in the x integration; beyond it only TF counts.
            double tVert = AverageThickness(TW, TWB);
            AS3 = IntegrateAs(I22, Xc, 0.0, B, x => (x > 0.0 && x < B) ? (x <= tVert ? D : TF) : 0.0);
        }

        public static void Tee(double D, double BF, double TF, double TW, double TWB, double I33, double I22, double Xc, double Yc, out double AS2, out double AS3)
        {
            // The depth integral runs from y = 0 at the end away from the flange, because
            // TeeWidthAtY places the flange in the top TF of D.
            AS2 = IntegrateAs(I33, Yc, 0.0, D, y => TeeWidthAtY(y, D, BF, TF, TW, TWB));
            double b = AverageThickness(TW, TWB);
            // The full-depth band of width b is centred on the flange. With BF = 0.2 and b = 0.01,
            // x0 = 0.095 and x1 = 0.105; outside that band only the flange thickness TF counts.
            double x0 = 0.5 * (BF - b), x1 = 0.5 * (BF + b);
            AS3 = IntegrateAs(I22, Xc, 0.0, BF, x =>
            {
                if (x <= 0.0 || x >= BF) return 0.0;
                if (x >= x0 && x <= x1) return D;
                return TF;
            });
        }

        public static void Channel(double D, double BF, double TF, double TW, double I33, double I22, double Xc, double Yc, out double AS2, out double AS3)
        {
            // The breadth across the depth is BF within TF of either edge, covering the two
            // flanges, and TW between them.
            AS2 = IntegrateAs(I33, Yc, 0.0, D, y =>
            {
                if (y <= 0.0 || y >= D) return 0.0;
                if (y <= TF || y >= D - TF) return BF;
                return TW;
            });
            // Across the width, the first TW carries the full depth D. Beyond it the two flanges
            // stack, so the breadth is 2·TF.
            AS3 = IntegrateAs(I22, Xc, 0.0, BF, x =>
            {
                if (x <= 0.0 || x >= BF) return 0.0;
                if (x <= TW) return D;
                return 2.0 * TF;
            });
        }

        /// <summary>
        /// Returns the energy-based shear area I² / ∫ Q(s)²/b(s) ds. Here Q(s) is the first moment,
        /// about the given centroid, of all area from s to s1, and b(s) is the breadth at s. For a
        /// solid rectangle of width b and depth h, the integral is b·h⁵/120 and I² is b²·h⁶/144,
        /// which gives 5/6·b·h, the same factor Rectangle applies directly.
        /// </summary>
        private static double IntegrateAs(double I, double centroid, double s0, double s1, System.Func<double, double> breadth)
        {
            // A non-positive inertia or an empty range yields 0 and skips the integration
            // entirely.
            if (I <= 0.0 || s1 <= s0) return 0.0;
            double ds = (s1 - s0) / StripCount;
            var d = new double[StripCount];
            var b = new double[StripCount];
            var a = new double[StripCount];
            for (int i = 0; i < StripCount; i++)
            {
                // Sampling at strip midpoints keeps s strictly inside (s0, s1), so the breadth
                // functions are never asked for the boundary values where they return 0.
                double s = s0 + (i + 0.5) * ds;
                double bb = breadth(s);
                b[i] = bb;
                a[i] = bb * ds;
                d[i] = s - centroid;
            }

            // sumMoment[i] is the suffix sum of d·a from strip i to the last strip, so each Q
            // costs one addition, and the extra slot at StripCount stays 0 as the seed. Because
            // the moments of all strips about the true centroid sum to about zero, summing from
            // either end gives the same Q².
            var sumMoment = new double[StripCount + 1];
            for (int i = StripCount - 1; i >= 0; i--)
                sumMoment[i] = sumMoment[i + 1] + d[i] * a[i];

            double q = 0.0;
            for (int i = 0; i < StripCount; i++)
            {
                // Strips with near-zero breadth are skipped, since Q²/b would grow without bound
                // there.
                if (b[i] <= 1e-18) continue;
                double qi = sumMoment[i];
                q += qi * qi / b[i] * ds;
            }
            // A non-positive sum, for example when every strip was skipped, returns 0 rather than
            // being used as a divisor.
            if (q <= 0.0) return 0.0;
            return I * I / q;
        }

        /// <summary>
        /// Averages two thicknesses and falls back to the larger one when the mean is not positive.
        /// For example, (0.01, 0.014) gives 0.012, and (-0.01, 0.0) gives 0.
        /// </summary>
        private static double AverageThickness(double tA, double tB)
        {
            double avg = 0.5 * (tA + tB);
            return avg > 0.0 ? avg : System.Math.Max(tA, tB);
        }

        /// <summary>
        /// Breadth is B within the bottom TF of the depth. Above that it varies linearly from TW at
        /// y = TF to TWB at y = D, so with D = 0.1, TF = 0.01, TW = 0.008 and TWB = 0.012, y =
        /// 0.055 gives frac 0.5 and a breadth of 0.010.
        /// </summary>
        private static double AngleWidthAtY(double y, double D, double B, double TF, double TW, double TWB)
        {
            if (y <= 0.0 || y >= D) return 0.0;
            if (y <= TF) return B;
            double span = D - TF;
            if (span <= 1e-18) return 0.0;
            double frac = (y - TF) / span;
            return TW + (TWB - TW) * frac;
        }

        /// <summary>
        /// Breadth is BF within the top TF of the depth. Below that it varies linearly from TWB at
        /// y = 0 to TW at y = D − TF, which is the reverse of the orientation in AngleWidthAtY.
        /// </summary>
        private static double TeeWidthAtY(double y, double D, double BF, double TF, double TW, double TWB)
        {
            if (y <= 0.0 || y >= D) return 0.0;
            if (y >= D - TF) return BF;
            double span = D - TF;
            if (span <= 1e-18) return 0.0;
            double frac = y / span;
            return TWB + (TW - TWB) * frac;
        }
    }

    public class StructuralFrameElement : IStructuralEntity
    {
        public string Name { get; set; } = string.Empty;
        public string MaterialName { get; set; } = string.Empty;

        /// <summary>
        /// The load arrays below are allocated with 100 slots and the hinge arrays with 10 slots,
        /// whatever these counts hold.
        /// </summary>
        public int LoadDNumber;
        public int LoadPNumber;
        public int HingeNumber;
        public double[] LoadDValue1 = new double[100];
        public double[] LoadDValue2 = new double[100];
        public double[] LoadDValue3 = new double[100];
        public double[] LoadDValue4 = new double[100];
        public double[] LoadDDistance1 = new double[100];
        public double[] LoadDDistance2 = new double[100];
        public double[] LoadDDistance3 = new double[100];
        public double[] LoadDDistance4 = new double[100];
        public int[] LoadDType = new int[100];
        public double[] LoadDUniform = new double[100];
        public int[] LoadDDirection = new int[100];
        public int[] LoadDPattern = new int[100];
        public int[] LoadDStyle = new int[100];
        public double[] LoadPValue = new double[100];
        public double[] LoadPDistance = new double[100];
        public int[] LoadPType = new int[100];
        public int[] LoadPDirection = new int[100];
        public int[] LoadPPattern = new int[100];
        public int[] LoadPStyle = new int[100];
        public int[] HingeType = new int[10];
        public double[] HingeLocation = new double[10];
        public string InJaez { get; set; } = string.Empty;
        public string InAamood { get; set; } = string.Empty;
        public ElementType Type { get; set; } = ElementType.Beam;
        /// <summary>
        /// Backing list that the constructor hands to GroupMembership.
        /// </summary>
        public List<int> GroupMembershipItems { get; } = new List<int>();

        /// <summary>
        /// Each sub-object starts non-null but can be set to null. The Ensure helpers below then
        /// recreate it with defaults on the next access through a forwarding property.
        /// </summary>
        public StructuralFrameModifiers Modifiers { get; set; } = new StructuralFrameModifiers();
        public StructuralFrameEndReleases Releases { get; set; } = new StructuralFrameEndReleases();
        public StructuralFrameEndOffsets EndOffsets { get; set; } = new StructuralFrameEndOffsets();
        public StructuralFrameLocalAxes LocalAxes { get; set; } = new StructuralFrameLocalAxes();
        public StructuralFrameMeshOptions Mesh { get; set; } = new StructuralFrameMeshOptions();
        public StructuralFrameOutputStations OutputStations { get; set; } = new StructuralFrameOutputStations();
        public StructuralFrameRenderCache RenderCache { get; set; } = new StructuralFrameRenderCache();
        public List<StructuralDistributedLoad> DistributedLoads { get; set; } = new List<StructuralDistributedLoad>();
        public List<StructuralPointLoad> PointLoads { get; set; } = new List<StructuralPointLoad>();
        public List<StructuralFrameTemperatureLoad> TemperatureLoads { get; set; } = new List<StructuralFrameTemperatureLoad>();
        public List<StructuralFrameHingeAssignment> Hinges { get; set; } = new List<StructuralFrameHingeAssignment>();

        /// <summary>
        /// These legacy names forward to the plain properties declared further down, so either name
        /// reads and writes the same value.
        /// </summary>
        public int FirstJoint { get { return StartJointIndex; } set { StartJointIndex = value; } }
        public int SecondJoint { get { return EndJointIndex; } set { EndJointIndex = value; } }
        public int Section { get { return SectionIndex; } set { SectionIndex = value; } }
        public double RotateAngel { get { return RotationAngle; } set { RotationAngle = value; } }
        public int SelectedPriv { get { return SelectedPrevious; } set { SelectedPrevious = value; } }
        public int Spring { get { return SpringIndex; } set { SpringIndex = value; } }
        public int Group { get { return GroupIndex; } set { GroupIndex = value; } }
        public int GroupNUM { get { return GroupMembershipCount; } set { GroupMembershipCount = value; } }
        /// <summary>
        /// Setting a facade property never replaces the facade. Null is ignored, and a non-null
        /// value's ToArray result is passed to CopyFrom on the existing instance, so references
        /// obtained earlier remain the ones the element uses.
        /// </summary>
        public StructuralLegacyInt0DFacade GroupIN { get => GroupMembership; set { if (value != null) GroupMembership.CopyFrom(value.ToArray()); } }
        public int FrameSelfWeightOption { get { return SelfWeightOption; } set { SelfWeightOption = value; } }
        /// <summary>
        /// Reading these forwarding properties, not only writing them, runs an Ensure helper and
        /// may create a sub-object. A freshly created sub-object carries only its own defaults.
        /// </summary>
        public int AnalisesSecNumbers { get { return EnsureOutputStations().AnalysisSectionCount; } set { EnsureOutputStations().AnalysisSectionCount = value; } }
        public int StationsType { get { return EnsureOutputStations().StationsType; } set { EnsureOutputStations().StationsType = value; } }
        public double MaxStationSpacingV { get { return EnsureOutputStations().MaxStationSpacing; } set { EnsureOutputStations().MaxStationSpacing = value; } }
        public int MinNumberStationsV { get { return EnsureOutputStations().MinNumberStations; } set { EnsureOutputStations().MinNumberStations = value; } }
        public int FrameSlabMesh { get { return EnsureMesh().FrameSlabMesh; } set { EnsureMesh().FrameSlabMesh = value; } }
        public int AutoMesh { get { return EnsureMesh().AutoMesh; } set { EnsureMesh().AutoMesh = value; } }
        public int MeshAtJoints { get { return EnsureMesh().MeshAtJoints; } set { EnsureMesh().MeshAtJoints = value; } }
        public int MeshAtFrames { get { return EnsureMesh().MeshAtFrames; } set { EnsureMesh().MeshAtFrames = value; } }
        public int MeshMinN { get { return EnsureMesh().MeshMinN; } set { EnsureMesh().MeshMinN = value; } }
        public int MeshMinNValue { get { return EnsureMesh().MeshMinNValue; } set { EnsureMesh().MeshMinNValue = value; } }
        public int MeshMaxL { get { return EnsureMesh().MeshMaxL; } set { EnsureMesh().MeshMaxL = value; } }
        public double MeshMaxLValue { get { return EnsureMesh().MeshMaxLValue; } set { EnsureMesh().MeshMaxLValue = value; } }
        public double DeltaX1 { get { return EnsureEndOffsets().DeltaX1; } set { EnsureEndOffsets().DeltaX1 = value; } }
        public double DeltaY1 { get { return EnsureEndOffsets().DeltaY1; } set { EnsureEndOffsets().DeltaY1 = value; } }
        public double DeltaZ1 { get { return EnsureEndOffsets().DeltaZ1; } set { EnsureEndOffsets().DeltaZ1 = value; } }
        public double DeltaX2 { get { return EnsureEndOffsets().DeltaX2; } set { EnsureEndOffsets().DeltaX2 = value; } }
        public double DeltaY2 { get { return EnsureEndOffsets().DeltaY2; } set { EnsureEndOffsets().DeltaY2 = value; } }
        public double DeltaZ2 { get { return EnsureEndOffsets().DeltaZ2; } set { EnsureEndOffsets().DeltaZ2 = value; } }
        public int EndOffsetAlongLength { get { return EnsureEndOffsets().Mode; } set { EnsureEndOffsets().Mode = value; } }
        public double EndOffsetI { get { return EnsureEndOffsets().OffsetI; } set { EnsureEndOffsets().OffsetI = value; } }
        public double EndOffsetJ { get { return EnsureEndOffsets().OffsetJ; } set { EnsureEndOffsets().OffsetJ = value; } }
        public double Rigidzonefactor { get { return EnsureEndOffsets().RigidZoneFactor; } set { EnsureEndOffsets().RigidZoneFactor = value; } }
        public double ModifiersArea { get { return EnsureModifiers().Area; } set { EnsureModifiers().Area = value; } }
        public double ModifiersShear2 { get { return EnsureModifiers().Shear2; } set { EnsureModifiers().Shear2 = value; } }
        public double ModifiersShear3 { get { return EnsureModifiers().Shear3; } set { EnsureModifiers().Shear3 = value; } }
        public double ModifiersTorsional { get { return EnsureModifiers().Torsional; } set { EnsureModifiers().Torsional = value; } }
        public double ModifiersI2 { get { return EnsureModifiers().I2; } set { EnsureModifiers().I2 = value; } }
        public double ModifiersI3 { get { return EnsureModifiers().I3; } set { EnsureModifiers().I3 = value; } }
        public double ModifiersMass { get { return EnsureModifiers().Mass; } set { EnsureModifiers().Mass = value; } }
        public double ModifiersWeight { get { return EnsureModifiers().Weight; } set { EnsureModifiers().Weight = value; } }
        public double ReleaseAxialI { get { return EnsureReleases().AxialI; } set { EnsureReleases().AxialI = value; } }
        public double ReleaseShear2I { get { return EnsureReleases().Shear2I; } set { EnsureReleases().Shear2I = value; } }
        public double ReleaseShear3I { get { return EnsureReleases().Shear3I; } set { EnsureReleases().Shear3I = value; } }
        public double ReleaseTorsionI { get { return EnsureReleases().TorsionI; } set { EnsureReleases().TorsionI = value; } }
        public double ReleaseMoment22I { get { return EnsureReleases().Moment22I; } set { EnsureReleases().Moment22I = value; } }
        public double ReleaseMoment33I { get { return EnsureReleases().Moment33I; } set { EnsureReleases().Moment33I = value; } }
        public double ReleaseAxialJ { get { return EnsureReleases().AxialJ; } set { EnsureReleases().AxialJ = value; } }
        public double ReleaseShear2J { get { return EnsureReleases().Shear2J; } set { EnsureReleases().Shear2J = value; } }
        public double ReleaseShear3J { get { return EnsureReleases().Shear3J; } set { EnsureReleases().Shear3J = value; } }
        public double ReleaseTorsionJ { get { return EnsureReleases().TorsionJ; } set { EnsureReleases().TorsionJ = value; } }
        public double ReleaseMoment22J { get { return EnsureReleases().Moment22J; } set { EnsureReleases().Moment22J = value; } }
        public double ReleaseMoment33J { get { return EnsureReleases().Moment33J; } set { EnsureReleases().Moment33J = value; } }
        public StructuralLegacyDouble1DFacade AxisX1 { get => EnsureLocalAxes().AxisX1; set { if (value != null) EnsureLocalAxes().AxisX1.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade AxisY1 { get => EnsureLocalAxes().AxisY1; set { if (value != null) EnsureLocalAxes().AxisY1.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade AxisZ1 { get => EnsureLocalAxes().AxisZ1; set { if (value != null) EnsureLocalAxes().AxisZ1.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade AxisX2 { get => EnsureLocalAxes().AxisX2; set { if (value != null) EnsureLocalAxes().AxisX2.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade AxisY2 { get => EnsureLocalAxes().AxisY2; set { if (value != null) EnsureLocalAxes().AxisY2.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade AxisZ2 { get => EnsureLocalAxes().AxisZ2; set { if (value != null) EnsureLocalAxes().AxisZ2.CopyFrom(value.ToArray()); } }
        /// <summary>
        /// Shape points live under RenderCache.Plan, Elevation and Axis3D. For example, setting
        /// RenderCache to null and then reading ShapePointXR recreates both the cache and a fresh
        /// Plan.
        /// </summary>
        public int ShapePointNumber { get { return EnsurePlan().PointCount; } set { EnsurePlan().PointCount = value; } }
        public int ShapeType2d { get { return EnsureRenderCache().ShapeType2d; } set { EnsureRenderCache().ShapeType2d = value; } }
        public StructuralLegacyDouble1DFacade ShapePointXR { get => EnsurePlan().XR; set { if (value != null) EnsurePlan().XR.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade ShapePointYR { get => EnsurePlan().YR; set { if (value != null) EnsurePlan().YR.CopyFrom(value.ToArray()); } }
        public StructuralLegacyFloat1DFacade ShapePointX2D { get => EnsurePlan().X2D; set { if (value != null) EnsurePlan().X2D.CopyFrom(value.ToArray()); } }
        public StructuralLegacyFloat1DFacade ShapePointY2D { get => EnsurePlan().Y2D; set { if (value != null) EnsurePlan().Y2D.CopyFrom(value.ToArray()); } }
        public int ShapePointNumberE { get { return EnsureElevation().PointCount; } set { EnsureElevation().PointCount = value; } }
        public StructuralLegacyDouble1DFacade ShapePointXRE { get => EnsureElevation().XRE; set { if (value != null) EnsureElevation().XRE.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade ShapePointYRE { get => EnsureElevation().YRE; set { if (value != null) EnsureElevation().YRE.CopyFrom(value.ToArray()); } }
        public StructuralLegacyDouble1DFacade ShapePointZRE { get => EnsureElevation().ZRE; set { if (value != null) EnsureElevation().ZRE.CopyFrom(value.ToArray()); } }
        public StructuralLegacyFloat1DFacade ShapePointX2DE { get => EnsureElevation().X2DE; set { if (value != null) EnsureElevation().X2DE.CopyFrom(value.ToArray()); } }
        public StructuralLegacyFloat1DFacade ShapePointY2DE { get => EnsureElevation().Y2DE; set { if (value != null) EnsureElevation().Y2DE.CopyFrom(value.ToArray()); } }
        public StructuralLegacyInt1DFacade AxisX13d { get => EnsureAxis3D().AxisX1; set { if (value != null) EnsureAxis3D().AxisX1.CopyFrom(value.ToArray()); } }
        public StructuralLegacyInt1DFacade AxisY13d { get => EnsureAxis3D().AxisY1; set { if (value != null) EnsureAxis3D().AxisY1.CopyFrom(value.ToArray()); } }
        public StructuralLegacyInt1DFacade AxisX23d { get => EnsureAxis3D().AxisX2; set { if (value != null) EnsureAxis3D().AxisX2.CopyFrom(value.ToArray()); } }
        public StructuralLegacyInt1DFacade AxisY23d { get => EnsureAxis3D().AxisY2; set { if (value != null) EnsureAxis3D().AxisY2.CopyFrom(value.ToArray()); } }

        private StructuralFrameModifiers EnsureModifiers() { return Modifiers ?? (Modifiers = new StructuralFrameModifiers()); }
        private StructuralFrameEndReleases EnsureReleases() { return Releases ?? (Releases = new StructuralFrameEndReleases()); }
        private StructuralFrameEndOffsets EnsureEndOffsets() { return EndOffsets ?? (EndOffsets = new StructuralFrameEndOffsets()); }
        private StructuralFrameLocalAxes EnsureLocalAxes() { return LocalAxes ?? (LocalAxes = new StructuralFrameLocalAxes()); }
        private StructuralFrameMeshOptions EnsureMesh() { return Mesh ?? (Mesh = new StructuralFrameMeshOptions()); }
        private StructuralFrameOutputStations EnsureOutputStations() { return OutputStations ?? (OutputStations = new StructuralFrameOutputStations()); }
        private StructuralFrameRenderCache EnsureRenderCache() { return RenderCache ?? (RenderCache = new StructuralFrameRenderCache()); }
        /// <summary>
        /// EnsurePlan, EnsureElevation and EnsureAxis3D call EnsureRenderCache first, so a null
        /// cache is rebuilt before its child is checked.
        /// </summary>
        private StructuralFramePlanShapePoints EnsurePlan() { return EnsureRenderCache().Plan ?? (EnsureRenderCache().Plan = new StructuralFramePlanShapePoints()); }
        private StructuralFrameElevationShapePoints EnsureElevation() { return EnsureRenderCache().Elevation ?? (EnsureRenderCache().Elevation = new StructuralFrameElevationShapePoints()); }
        private StructuralFrameAxis3D EnsureAxis3D() { return EnsureRenderCache().Axis3D ?? (EnsureRenderCache().Axis3D = new StructuralFrameAxis3D()); }

        public int Index { get; set; }
        public int StartJointIndex { get; set; }
        public int EndJointIndex { get; set; }
        public int SectionIndex { get; set; }
        public int MaterialIndex { get; set; }
        public double Length { get; set; }
        public double RotationAngle { get; set; }
        public int LegacyType { get; set; }
        public int Visible { get; set; }
        public int Selected { get; set; }
        public int SelectedPrevious { get; set; }
        public int GroupIndex { get; set; }
        /// <summary>
        /// Getter-only, so its contents change through GroupIN or the facade itself and the
        /// instance is never swapped.
        /// </summary>
        public StructuralLegacyInt0DFacade GroupMembership { get; }
        public int GroupMembershipCount { get; set; }
        public int Secondary { get; set; }
        public int SpringIndex { get; set; }
        public int SelfWeightOption { get; set; }

        /// <summary>
        /// GroupMembership is built here because it needs the GroupMembershipItems list, which
        /// field initializers have already created before this body runs; the value 20 is passed
        /// along with it.
        /// </summary>
        public StructuralFrameElement() { GroupMembership = new StructuralLegacyInt0DFacade(GroupMembershipItems, 20); }
    }
}
