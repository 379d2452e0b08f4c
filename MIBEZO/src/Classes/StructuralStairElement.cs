/*
 * Holds one stair element's data in typed lists: geometry points, group membership, distributed
 * and point loads, longitudinal and step bars, display points for three planes, axis rows and
 * per-span or per-support values. The many public facade fields are built in the constructor over
 * these same lists, and each is handed either the element itself with a getter/setter pair for one
 * member of the list items, or a list directly. Access by number is 1-based throughout. Ensure
 * methods grow a list on demand, TryGet methods only read, and the count properties clamp negative
 * values to zero before sizing their lists.
 */
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Stair element with geometry, loads, reinforcement and display data.
    /// </summary>
    public class StructuralStairElement : IStructuralEntity
    {
        public int GroupNUM;
        public string Name;
        public int Group;
        public int Section;
        public double Width;
        public double Height;
        public int StepsNumber;
        public double StepHeight;
        public double StepWidth;
        public int PickPoint;
        public int Selected;
        public int Visible;
        public int Inelev;
        public int PointsNumberelev;
        public int In2d;
        public int StartRestrain;
        public int EndRestrain;
        public int BarNumUP;
        public int BarNumDN;
        public double DiameterUP;
        public double DiameterDN;
        public double StepsBarsD;
        public double StepsBarsDSh;
        public int StepsBarsPerMeter;

        /// <summary>
        /// Backing fields for the four count properties below; each is written only by its own
        /// setter, so it is never negative.
        /// </summary>
        private int _pointNumbers;
        private int _loadDNumber;
        private int _loadPNumber;
        private int _longitudinalBarsNumber;

        /// <summary>
        /// Coordinate views over GeometryPoints: each facade gets the element and a lambda pair
        /// selecting X, Y or Z of a StructuralStairPoint, so reads and writes go to the point
        /// objects rather than to separate arrays.
        /// </summary>
        public StairPointCoordFacade PointXR;
        public StairPointCoordFacade PointYR;
        public StairPointCoordFacade PointZR;
        /// <summary>
        /// Set in the constructor to wrap the GroupMembership list, not an element-based selector.
        /// </summary>
        public StructuralLegacyInt1DFacade GroupIN;
        /// <summary>
        /// Views over DistributedLoads, one per member of StructuralStairDistributedLoad (four
        /// values, four distances, type, uniform, direction, pattern, style); all of them share the
        /// same list of load objects.
        /// </summary>
        public StairDistributedLoadDoubleFacade LoadDValue1;
        public StairDistributedLoadDoubleFacade LoadDValue2;
        public StairDistributedLoadDoubleFacade LoadDValue3;
        public StairDistributedLoadDoubleFacade LoadDValue4;
        public StairDistributedLoadDoubleFacade LoadDDistance1;
        public StairDistributedLoadDoubleFacade LoadDDistance2;
        public StairDistributedLoadDoubleFacade LoadDDistance3;
        public StairDistributedLoadDoubleFacade LoadDDistance4;
        public StairDistributedLoadIntFacade LoadDType;
        public StairDistributedLoadDoubleFacade LoadDUniform;
        public StairDistributedLoadIntFacade LoadDDirection;
        public StairDistributedLoadIntFacade LoadDPattern;
        public StairDistributedLoadIntFacade LoadDStyle;
        /// <summary>
        /// Views over PointLoads, each bound to one member of StructuralStairPointLoad.
        /// </summary>
        public StairPointLoadDoubleFacade LoadPValue;
        public StairPointLoadDoubleFacade LoadPDistance;
        public StairPointLoadIntFacade LoadPType;
        public StairPointLoadIntFacade LoadPDirection;
        public StairPointLoadIntFacade LoadPPattern;
        public StairPointLoadIntFacade LoadPStyle;
        /// <summary>
        /// Views over LongitudinalBars; the X and Y path facades below use a different selector, on
        /// path entries (p.X, p.Y), rather than on the bar itself.
        /// </summary>
        public StairLongBarIntFacade LongitudinalBarType;
        public StairLongBarDoubleFacade LongitudinalBarD;
        public StairLongBarIntFacade LongitudinalBarN;
        public StairLongBarIntFacade LongitudinalBarPoints;
        public StairLongBarPathDouble2DFacade LongitudinalBarX;
        public StairLongBarPathDouble2DFacade LongitudinalBarY;
        /// <summary>
        /// Views over StepBars; StepBarD and StepBarDSh select the bar's D and DSh, while
        /// StepsBarPointX and StepsBarPointY select X and Y of the bar's path entries.
        /// </summary>
        public StairStepBarDoubleFacade StepBarD;
        public StairStepBarDoubleFacade StepBarDSh;
        public StairStepBarIntFacade StepsBarPoints;
        public StairStepBarPathDouble2DFacade StepsBarPointX;
        public StairStepBarPathDouble2DFacade StepsBarPointY;
        public StairStepBarDoubleFacade StepsBarPointXSh;
        public StairStepBarDoubleFacade StepsBarPointYSh;
        /// <summary>
        /// Display views, each bound to a StairDisplayPlane value; 3d, elev and 2d facades pass
        /// Plan3d, Elev and Plan2d so they address Display3d, DisplayElev and Display2d as
        /// EnsureDisplayPoint maps them.
        /// </summary>
        public StairDisplayFloat1DFacade PointX3d;
        public StairDisplayFloat1DFacade PointY3d;
        /// <summary>
        /// Sub-point facades take only a getter (p.SubX, p.SubXR, p.SubXf and so on) and no setter
        /// lambda, unlike the single-value display facades.
        /// </summary>
        public StairDisplaySubInt2DFacade PointX3dsub;
        public StairDisplaySubInt2DFacade PointY3dsub;
        public StairDisplaySubDouble2DFacade PointX3dsubR;
        public StairDisplaySubDouble2DFacade PointY3dsubR;
        public StairDisplaySubDouble2DFacade PointZ3dsubR;
        public StairDisplayFloat1DFacade PointXelev;
        public StairDisplayFloat1DFacade PointYelev;
        /// <summary>
        /// These two wrap the plain ElevSubX and ElevSubY float lists directly, not display points.
        /// </summary>
        public StructuralLegacyFloat1DFacade PointXelevsub;
        public StructuralLegacyFloat1DFacade PointYelevsub;
        public StairDisplayFloat1DFacade PointX2d;
        public StairDisplayFloat1DFacade PointY2d;
        public StairDisplaySubFloat2DFacade PointX2dsub;
        public StairDisplaySubFloat2DFacade PointY2dsub;
        /// <summary>
        /// Axis row views; each receives the element and a selector returning one of the internal
        /// AxisX1Rows..AxisZ2Rows lists.
        /// </summary>
        public StairAxisDouble2DFacade AxisX1;
        public StairAxisDouble2DFacade AxisY1;
        public StairAxisDouble2DFacade AxisZ1;
        public StairAxisDouble2DFacade AxisX2;
        public StairAxisDouble2DFacade AxisY2;
        public StairAxisDouble2DFacade AxisZ2;
        /// <summary>
        /// Per-span and per-support views, each wrapping one private readonly list created at its
        /// declaration.
        /// </summary>
        public StructuralLegacyInt1DFacade AnalisesSecNumbers;
        public StructuralLegacyDouble1DFacade SpanLength;
        public StructuralLegacyDouble1DFacade SpanCover;
        public StructuralLegacyInt1DFacade SupportNO;
        public StructuralLegacyDouble1DFacade SupportWeidth;
        public StructuralLegacyInt1DFacade SpanBarsNUP;
        public StructuralLegacyInt1DFacade SpanBarsDUP;
        public StructuralLegacyInt1DFacade SpanBarsNDN;
        public StructuralLegacyInt1DFacade SpanBarsDDN;
        public StructuralLegacyInt1DFacade SupportBarsNUP;
        public StructuralLegacyInt1DFacade SupportBarsDUP;
        public StructuralLegacyInt1DFacade SupportBarsNDN;
        public StructuralLegacyInt1DFacade SupportBarsDDN;

        public int Index { get; set; }

        /// <summary>
        /// Builds every facade over this instance's lists; field initializers run before this body,
        /// so every list passed here (GroupMembership, ElevSubX, _spanLength, etc.) already exists
        /// and is never null.
        /// </summary>
        public StructuralStairElement()
        {
            // The lambdas capture no state; each facade reads or writes one member of an item in
            // the list chosen by the facade type, e.g. PointZR sets GeometryPoints item .Z.
            PointXR = new StairPointCoordFacade(this, x => x.X, (x, v) => x.X = v);
            PointYR = new StairPointCoordFacade(this, x => x.Y, (x, v) => x.Y = v);
            PointZR = new StairPointCoordFacade(this, x => x.Z, (x, v) => x.Z = v);
            // Unlike the facades above, this one gets the list itself, so it sees the same
            // GroupMembership instance that callers of the property see.
            GroupIN = new StructuralLegacyInt1DFacade(GroupMembership, 0);
            LoadDValue1 = new StairDistributedLoadDoubleFacade(this, l => l.Value1, (l, v) => l.Value1 = v);
            LoadDValue2 = new StairDistributedLoadDoubleFacade(this, l => l.Value2, (l, v) => l.Value2 = v);
            LoadDValue3 = new StairDistributedLoadDoubleFacade(this, l => l.Value3, (l, v) => l.Value3 = v);
            LoadDValue4 = new StairDistributedLoadDoubleFacade(this, l => l.Value4, (l, v) => l.Value4 = v);
            LoadDDistance1 = new StairDistributedLoadDoubleFacade(this, l => l.Distance1, (l, v) => l.Distance1 = v);
            LoadDDistance2 = new StairDistributedLoadDoubleFacade(this, l => l.Distance2, (l, v) => l.Distance2 = v);
            LoadDDistance3 = new StairDistributedLoadDoubleFacade(this, l => l.Distance3, (l, v) => l.Distance3 = v);
            LoadDDistance4 = new StairDistributedLoadDoubleFacade(this, l => l.Distance4, (l, v) => l.Distance4 = v);
            LoadDType = new StairDistributedLoadIntFacade(this, l => l.Type, (l, v) => l.Type = v);
            LoadDUniform = new StairDistributedLoadDoubleFacade(this, l => l.Uniform, (l, v) => l.Uniform = v);
            LoadDDirection = new StairDistributedLoadIntFacade(this, l => l.Direction, (l, v) => l.Direction = v);
            LoadDPattern = new StairDistributedLoadIntFacade(this, l => l.Pattern, (l, v) => l.Pattern = v);
            LoadDStyle = new StairDistributedLoadIntFacade(this, l => l.Style, (l, v) => l.Style = v);
            LoadPValue = new StairPointLoadDoubleFacade(this, l => l.Value, (l, v) => l.Value = v);
            LoadPDistance = new StairPointLoadDoubleFacade(this, l => l.Distance, (l, v) => l.Distance = v);
            LoadPType = new StairPointLoadIntFacade(this, l => l.Type, (l, v) => l.Type = v);
            LoadPDirection = new StairPointLoadIntFacade(this, l => l.Direction, (l, v) => l.Direction = v);
            LoadPPattern = new StairPointLoadIntFacade(this, l => l.Pattern, (l, v) => l.Pattern = v);
            LoadPStyle = new StairPointLoadIntFacade(this, l => l.Style, (l, v) => l.Style = v);
            LongitudinalBarType = new StairLongBarIntFacade(this, b => b.Type, (b, v) => b.Type = v);
            LongitudinalBarD = new StairLongBarDoubleFacade(this, b => b.D, (b, v) => b.D = v);
            LongitudinalBarN = new StairLongBarIntFacade(this, b => b.N, (b, v) => b.N = v);
            LongitudinalBarPoints = new StairLongBarIntFacade(this, b => b.Points, (b, v) => b.Points = v);
            LongitudinalBarX = new StairLongBarPathDouble2DFacade(this, p => p.X, (p, v) => p.X = v);
            LongitudinalBarY = new StairLongBarPathDouble2DFacade(this, p => p.Y, (p, v) => p.Y = v);
            StepBarD = new StairStepBarDoubleFacade(this, b => b.D, (b, v) => b.D = v);
            StepBarDSh = new StairStepBarDoubleFacade(this, b => b.DSh, (b, v) => b.DSh = v);
            StepsBarPoints = new StairStepBarIntFacade(this, b => b.Points, (b, v) => b.Points = v);
            StepsBarPointX = new StairStepBarPathDouble2DFacade(this, p => p.X, (p, v) => p.X = v);
            StepsBarPointY = new StairStepBarPathDouble2DFacade(this, p => p.Y, (p, v) => p.Y = v);
            StepsBarPointXSh = new StairStepBarDoubleFacade(this, b => b.PointXSh, (b, v) => b.PointXSh = v);
            StepsBarPointYSh = new StairStepBarDoubleFacade(this, b => b.PointYSh, (b, v) => b.PointYSh = v);
            // Same plane for X and Y, so PointX3d and PointY3d address the same
            // StructuralStairDisplayPoint objects in Display3d.
            PointX3d = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Plan3d, p => p.X, (p, v) => p.X = v);
            PointY3d = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Plan3d, p => p.Y, (p, v) => p.Y = v);
            PointX3dsub = new StairDisplaySubInt2DFacade(this, StairDisplayPlane.Plan3d, p => p.SubX);
            PointY3dsub = new StairDisplaySubInt2DFacade(this, StairDisplayPlane.Plan3d, p => p.SubY);
            PointX3dsubR = new StairDisplaySubDouble2DFacade(this, StairDisplayPlane.Plan3d, p => p.SubXR);
            PointY3dsubR = new StairDisplaySubDouble2DFacade(this, StairDisplayPlane.Plan3d, p => p.SubYR);
            PointZ3dsubR = new StairDisplaySubDouble2DFacade(this, StairDisplayPlane.Plan3d, p => p.SubZR);
            PointXelev = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Elev, p => p.X, (p, v) => p.X = v);
            PointYelev = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Elev, p => p.Y, (p, v) => p.Y = v);
            // Wraps the ElevSubX and ElevSubY lists directly rather than going through DisplayElev
            // points.
            PointXelevsub = new StructuralLegacyFloat1DFacade(ElevSubX, 0);
            PointYelevsub = new StructuralLegacyFloat1DFacade(ElevSubY, 0);
            PointX2d = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Plan2d, p => p.X, (p, v) => p.X = v);
            PointY2d = new StairDisplayFloat1DFacade(this, StairDisplayPlane.Plan2d, p => p.Y, (p, v) => p.Y = v);
            PointX2dsub = new StairDisplaySubFloat2DFacade(this, StairDisplayPlane.Plan2d, p => p.SubXf);
            PointY2dsub = new StairDisplaySubFloat2DFacade(this, StairDisplayPlane.Plan2d, p => p.SubYf);
            // The selector goes through the internal AxisX1Rows property, so the facade reaches
            // the private _axisX1 list without it being made public.
            AxisX1 = new StairAxisDouble2DFacade(this, s => s.AxisX1Rows);
            AxisY1 = new StairAxisDouble2DFacade(this, s => s.AxisY1Rows);
            AxisZ1 = new StairAxisDouble2DFacade(this, s => s.AxisZ1Rows);
            AxisX2 = new StairAxisDouble2DFacade(this, s => s.AxisX2Rows);
            AxisY2 = new StairAxisDouble2DFacade(this, s => s.AxisY2Rows);
            AxisZ2 = new StairAxisDouble2DFacade(this, s => s.AxisZ2Rows);
            // Each wraps the private list of the same meaning; the readonly fields keep these list
            // instances fixed for the element's lifetime, so the facades never point at a stale
            // list.
            AnalisesSecNumbers = new StructuralLegacyInt1DFacade(_analisesSecNumbers, 0);
            SpanLength = new StructuralLegacyDouble1DFacade(_spanLength, 0);
            SpanCover = new StructuralLegacyDouble1DFacade(_spanCover, 0);
            SupportNO = new StructuralLegacyInt1DFacade(_supportNo, 0);
            SupportWeidth = new StructuralLegacyDouble1DFacade(_supportWeidth, 0);
            SpanBarsNUP = new StructuralLegacyInt1DFacade(_spanBarsNUp, 0);
            SpanBarsDUP = new StructuralLegacyInt1DFacade(_spanBarsDUp, 0);
            SpanBarsNDN = new StructuralLegacyInt1DFacade(_spanBarsNDn, 0);
            SpanBarsDDN = new StructuralLegacyInt1DFacade(_spanBarsDDn, 0);
            SupportBarsNUP = new StructuralLegacyInt1DFacade(_supportBarsNUp, 0);
            SupportBarsDUP = new StructuralLegacyInt1DFacade(_supportBarsDUp, 0);
            SupportBarsNDN = new StructuralLegacyInt1DFacade(_supportBarsNDn, 0);
            SupportBarsDDN = new StructuralLegacyInt1DFacade(_supportBarsDDn, 0);
        }

        /// <summary>
        /// Expose the private axis lists only within the assembly, for the axis facade selectors in
        /// the constructor.
        /// </summary>
        internal List<List<double>> AxisX1Rows => _axisX1;
        internal List<List<double>> AxisY1Rows => _axisY1;
        internal List<List<double>> AxisZ1Rows => _axisZ1;
        internal List<List<double>> AxisX2Rows => _axisX2;
        internal List<List<double>> AxisY2Rows => _axisY2;
        internal List<List<double>> AxisZ2Rows => _axisZ2;

        /// <summary>
        /// Point count; the setter both stores the clamped value and sizes GeometryPoints through
        /// LegacyListHelper.EnsureCount.
        /// </summary>
        public int PointNumbers
        {
            get => _pointNumbers;
            set
            {
                // A negative value is stored as 0, e.g. PointNumbers = -3 leaves PointNumbers at
                // 0.
                _pointNumbers = value < 0 ? 0 : value;
                // New items come from the factory lambda, so any slot created here is a fresh
                // StructuralStairPoint, not null.
                LegacyListHelper.EnsureCount(GeometryPoints, _pointNumbers, () => new StructuralStairPoint());
            }
        }

        public int LoadDNumber
        {
            get => _loadDNumber;
            set
            {
                // Same clamp as PointNumbers: negative counts become 0 before DistributedLoads is
                // sized.
                _loadDNumber = value < 0 ? 0 : value;
                LegacyListHelper.EnsureCount(DistributedLoads, _loadDNumber, () => new StructuralStairDistributedLoad());
            }
        }

        public int LoadPNumber
        {
            get => _loadPNumber;
            set
            {
                // Negative counts become 0 before PointLoads is sized.
                _loadPNumber = value < 0 ? 0 : value;
                LegacyListHelper.EnsureCount(PointLoads, _loadPNumber, () => new StructuralStairPointLoad());
            }
        }

        public int LongitudinalBarsNumber
        {
            get => _longitudinalBarsNumber;
            set
            {
                // Negative counts become 0 before LongitudinalBars is sized.
                _longitudinalBarsNumber = value < 0 ? 0 : value;
                LegacyListHelper.EnsureCount(LongitudinalBars, _longitudinalBarsNumber, () => new StructuralStairLongitudinalBar());
            }
        }

        /// <summary>
        /// Get-only lists: the instances are fixed at construction and shared with the facades, so
        /// callers change contents, never the list reference.
        /// </summary>
        public List<StructuralStairPoint> GeometryPoints { get; } = new List<StructuralStairPoint>();
        public List<int> GroupMembership { get; } = new List<int>();
        public List<StructuralStairDistributedLoad> DistributedLoads { get; } = new List<StructuralStairDistributedLoad>();
        public List<StructuralStairPointLoad> PointLoads { get; } = new List<StructuralStairPointLoad>();
        public List<StructuralStairLongitudinalBar> LongitudinalBars { get; } = new List<StructuralStairLongitudinalBar>();
        /// <summary>
        /// StepBars, the display lists and the elevation sub lists have no count property here;
        /// they grow through EnsureStepBar, EnsureDisplayPoint or direct list use.
        /// </summary>
        public List<StructuralStairStepBar> StepBars { get; } = new List<StructuralStairStepBar>();
        public List<StructuralStairDisplayPoint> Display3d { get; } = new List<StructuralStairDisplayPoint>();
        public List<StructuralStairDisplayPoint> Display2d { get; } = new List<StructuralStairDisplayPoint>();
        public List<StructuralStairDisplayPoint> DisplayElev { get; } = new List<StructuralStairDisplayPoint>();
        public List<float> ElevSubX { get; } = new List<float>();
        public List<float> ElevSubY { get; } = new List<float>();

        /// <summary>
        /// Private storage for the axis rows; each entry is itself a list of doubles, reached by
        /// the facades through the Rows properties above.
        /// </summary>
        readonly List<List<double>> _axisX1 = new List<List<double>>();
        readonly List<List<double>> _axisY1 = new List<List<double>>();
        readonly List<List<double>> _axisZ1 = new List<List<double>>();
        readonly List<List<double>> _axisX2 = new List<List<double>>();
        readonly List<List<double>> _axisY2 = new List<List<double>>();
        readonly List<List<double>> _axisZ2 = new List<List<double>>();
        /// <summary>
        /// Private storage behind the span and support facades.
        /// </summary>
        readonly List<int> _analisesSecNumbers = new List<int>();
        readonly List<double> _spanLength = new List<double>();
        readonly List<double> _spanCover = new List<double>();
        readonly List<int> _supportNo = new List<int>();
        readonly List<double> _supportWeidth = new List<double>();
        readonly List<int> _spanBarsNUp = new List<int>();
        readonly List<int> _spanBarsDUp = new List<int>();
        readonly List<int> _spanBarsNDn = new List<int>();
        readonly List<int> _spanBarsDDn = new List<int>();
        readonly List<int> _supportBarsNUp = new List<int>();
        readonly List<int> _supportBarsDUp = new List<int>();
        readonly List<int> _supportBarsNDn = new List<int>();
        readonly List<int> _supportBarsDDn = new List<int>();

        /// <summary>Ensures <paramref name="oneBasedIndex"/> exists (1-based).</summary>
        public StructuralStairPoint EnsurePoint(int oneBasedIndex)
        {
            // Returns the point at a 1-based slot, creating slots as needed; index 0 or below is
            // rejected before any growth, so an invalid call leaves the list unchanged.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            // The [oneBasedIndex - 1] read below relies on this call leaving at least
            // oneBasedIndex items; e.g. with 2 points, EnsurePoint(5) needs slots 3 to 5 before
            // GeometryPoints[4] is read.
            LegacyListHelper.EnsureCount(GeometryPoints, oneBasedIndex, () => new StructuralStairPoint());
            return GeometryPoints[oneBasedIndex - 1];
        }

        /// <summary>
        /// Read-only counterpart of EnsurePoint: it never adds items and reports failure with false
        /// and a null point instead of throwing.
        /// </summary>
        public bool TryGetPoint(int oneBasedIndex, out StructuralStairPoint point)
        {
            // Set first so every false return leaves point null.
            point = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            int index = oneBasedIndex - 1;
            // With 3 points, slot 4 gives index 3, which is not below Count, so it returns false;
            // slot 3 gives index 2 and succeeds.
            if (index >= GeometryPoints.Count)
            {
                return false;
            }

            point = GeometryPoints[index];
            return true;
        }

        /// <summary>Distributed load &#x2014; 1-based slot.</summary>
        public StructuralStairDistributedLoad EnsureDistributedLoad(int oneBasedIndex)
        {
            // Same pattern as EnsurePoint over DistributedLoads; the Ensure methods leave
            // _loadDNumber as it is, so LoadDNumber can be lower than DistributedLoads.Count after
            // a call here.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            LegacyListHelper.EnsureCount(DistributedLoads, oneBasedIndex, () => new StructuralStairDistributedLoad());
            return DistributedLoads[oneBasedIndex - 1];
        }

        /// <summary>
        /// Returns false with null for slot 0 or below, or for a slot past the end of
        /// DistributedLoads; never grows the list.
        /// </summary>
        public bool TryGetDistributedLoad(int oneBasedIndex, out StructuralStairDistributedLoad load)
        {
            load = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            int index = oneBasedIndex - 1;
            if (index >= DistributedLoads.Count)
            {
                return false;
            }

            load = DistributedLoads[index];
            return true;
        }

        /// <summary>Point load &#x2014; 1-based slot.</summary>
        public StructuralStairPointLoad EnsurePointLoad(int oneBasedIndex)
        {
            // Same pattern over PointLoads; LoadPNumber is not changed here.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            LegacyListHelper.EnsureCount(PointLoads, oneBasedIndex, () => new StructuralStairPointLoad());
            return PointLoads[oneBasedIndex - 1];
        }

        /// <summary>
        /// Non-growing lookup in PointLoads, false and null when the slot is out of range.
        /// </summary>
        public bool TryGetPointLoad(int oneBasedIndex, out StructuralStairPointLoad load)
        {
            load = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            int index = oneBasedIndex - 1;
            if (index >= PointLoads.Count)
            {
                return false;
            }

            load = PointLoads[index];
            return true;
        }

        /// <summary>Longitudinal bar &#x2014; 1-based slot.</summary>
        public StructuralStairLongitudinalBar EnsureLongitudinalBar(int oneBasedIndex)
        {
            // Same pattern over LongitudinalBars; LongitudinalBarsNumber is not changed here.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            LegacyListHelper.EnsureCount(LongitudinalBars, oneBasedIndex, () => new StructuralStairLongitudinalBar());
            return LongitudinalBars[oneBasedIndex - 1];
        }

        /// <summary>
        /// Non-growing lookup in LongitudinalBars, false and null when the slot is out of range.
        /// </summary>
        public bool TryGetLongitudinalBar(int oneBasedIndex, out StructuralStairLongitudinalBar bar)
        {
            bar = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            int index = oneBasedIndex - 1;
            if (index >= LongitudinalBars.Count)
            {
                return false;
            }

            bar = LongitudinalBars[index];
            return true;
        }

        /// <summary>Step bar &#x2014; 1-based slot.</summary>
        public StructuralStairStepBar EnsureStepBar(int oneBasedIndex)
        {
            // Same pattern over StepBars.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            LegacyListHelper.EnsureCount(StepBars, oneBasedIndex, () => new StructuralStairStepBar());
            return StepBars[oneBasedIndex - 1];
        }

        /// <summary>
        /// Non-growing lookup in StepBars, false and null when the slot is out of range.
        /// </summary>
        public bool TryGetStepBar(int oneBasedIndex, out StructuralStairStepBar bar)
        {
            bar = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            int index = oneBasedIndex - 1;
            if (index >= StepBars.Count)
            {
                return false;
            }

            bar = StepBars[index];
            return true;
        }

        /// <summary>Display point for plane <paramref name="plane"/> &#x2014; 1-based.</summary>
        public StructuralStairDisplayPoint EnsureDisplayPoint(int oneBasedIndex, StairDisplayPlane plane)
        {
            // Invalid slots are rejected before the plane is looked at, so nothing is created for
            // them.
            if (oneBasedIndex < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(oneBasedIndex));
            }

            List<StructuralStairDisplayPoint> list;
            // Picks the list for the plane; only Elev and Plan2d are matched by name.
            switch (plane)
            {
                case StairDisplayPlane.Elev:
                    list = DisplayElev;
                    break;
                case StairDisplayPlane.Plan2d:
                    list = Display2d;
                    break;
                // Plan3d and any other enum value, including an undefined cast integer, fall
                // through to Display3d.
                default:
                    list = Display3d;
                    break;
            }

            // Grows only the chosen plane's list; the other two display lists keep their sizes.
            LegacyListHelper.EnsureCount(list, oneBasedIndex, () => new StructuralStairDisplayPoint());
            return list[oneBasedIndex - 1];
        }

        /// <summary>
        /// Uses the same plane-to-list mapping as EnsureDisplayPoint, so both methods agree on
        /// which list a plane means, but this one never grows it.
        /// </summary>
        public bool TryGetDisplayPoint(int oneBasedIndex, StairDisplayPlane plane, out StructuralStairDisplayPoint point)
        {
            point = null;
            if (oneBasedIndex < 1)
            {
                return false;
            }

            // Default also maps unnamed plane values to Display3d here, matching the Ensure
            // method.
            List<StructuralStairDisplayPoint> list;
            switch (plane)
            {
                case StairDisplayPlane.Elev:
                    list = DisplayElev;
                    break;
                case StairDisplayPlane.Plan2d:
                    list = Display2d;
                    break;
                default:
                    list = Display3d;
                    break;
            }

            // The bounds check is against the chosen list only; e.g. slot 2 can succeed for Plan2d
            // and fail for Elev on the same element.
            int index = oneBasedIndex - 1;
            if (index >= list.Count)
            {
                return false;
            }

            point = list[index];
            return true;
        }
    }
}
