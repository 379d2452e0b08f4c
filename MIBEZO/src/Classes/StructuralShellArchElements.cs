/*
 * Holds plain data records for several structural element kinds: a strip element with fixed-size
 * per-point arrays, an Aamood element built from span, support, stirrup and draft-bar lists, arch
 * wall sections with a live and a draft copy, and a shell arch element with 50-slot point arrays.
 * The Aamood element keeps its lists sized through count properties and Ensure methods. It also
 * exposes array-like facade fields; its constructor hands each facade this element plus a getter
 * and setter lambda over one field of a span, support, bar, stirrup or point. Wall sections move
 * values between their live fields and Draft only through explicit copy calls, and each of these
 * calls rebuilds the layer list.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Strip element data stored as parallel arrays indexed by slot, on top of the fields inherited
    /// from StructuralJaezElement; one slot index addresses the same point or part across every
    /// array.
    /// </summary>
    public class StructuralStripElement : StructuralJaezElement
    {
        /// <summary>
        /// Initial length of every per-point and per-part array below, so slot indices start in the
        /// range 0 to 19.
        /// </summary>
        public const int PointSlots = 20;
        /// <summary>
        /// Initial length of PartLoadF and of the first dimension of PartLoad.
        /// </summary>
        public const int PartLoadSlots = 20;

        /// <summary>
        /// Builds a string array of length n whose entries are string.Empty rather than the null a
        /// new string array starts with, so callers can read any slot without a null check; n of
        /// zero gives an empty array.
        /// </summary>
        private static string[] CreateEmptyStrings(int n)
        {
            var a = new string[n];
            for (var i = 0; i < n; i++)
                a[i] = string.Empty;
            return a;
        }

        /// <summary>
        /// These arrays are only initialised to PointSlots entries; the public setters can replace
        /// them with arrays of any length, so code indexing them should use the current array's
        /// Length rather than the constant.
        /// </summary>
        public double[] PointX { get; set; } = new double[PointSlots];
        public double[] PointY { get; set; } = new double[PointSlots];
        public double[] PointZ { get; set; } = new double[PointSlots];
        public int[] PointX2d { get; set; } = new int[PointSlots];
        public int[] PointY2d { get; set; } = new int[PointSlots];
        public int[] AutoW { get; set; } = new int[PointSlots];
        public double[] StWL { get; set; } = new double[PointSlots];
        public double[] StWR { get; set; } = new double[PointSlots];
        public double[] EnWL { get; set; } = new double[PointSlots];
        public double[] EnWR { get; set; } = new double[PointSlots];
        /// <summary>
        /// Plain public fields rather than properties, holding single values for the whole strip
        /// rather than per-slot data.
        /// </summary>
        public int Duplicated;
        /// <summary>
        /// Count kept alongside SegmentL, which stays sized to PointSlots; nothing in this class
        /// ties the two together.
        /// </summary>
        public int SegmentNumber;
        public double[] SegmentL { get; set; } = new double[PointSlots];
        /// <summary>
        /// Count kept alongside the Part arrays, which likewise stay at their own fixed size
        /// whatever value this holds.
        /// </summary>
        public int PartN;
        public double[] PartL { get; set; } = new double[PointSlots];
        public double[] PartLoadF { get; set; } = new double[PartLoadSlots];
        public double[] PartW { get; set; } = new double[PointSlots];
        public double[] PartH { get; set; } = new double[PointSlots];
        public double[] PartBF { get; set; } = new double[PointSlots];
        public double[] PartTF { get; set; } = new double[PointSlots];
        public double[] PartTW { get; set; } = new double[PointSlots];
        public double[] PartTWB { get; set; } = new double[PointSlots];
        /// <summary>
        /// Filled through CreateEmptyStrings so each section name starts as an empty string, e.g.
        /// PartSEC[5] reads "" on a fresh element.
        /// </summary>
        public string[] PartSEC { get; set; } = CreateEmptyStrings(PointSlots);
        public int[] PartSL { get; set; } = new int[PointSlots];
        public int[] PartProType { get; set; } = new int[PointSlots];
        public int[] PartSecNumbers { get; set; } = new int[PointSlots];
        /// <summary>
        /// Two-dimensional table sized [PartLoadSlots, PointSlots], so with both constants at 20 it
        /// holds 400 zero-initialised values, read as PartLoad[load, slot].
        /// </summary>
        public double[,] PartLoad { get; set; } = new double[PartLoadSlots, PointSlots];
        public int DesignMe;
        public int DesignType;
        public int Rebar;
        public int CoverType;
        public double CoverTop;
        public double CoverBottom;
        public double ReducedLive;
        public int Selected;
        public int Visible;
        public int[] SupportType { get; set; } = new int[PointSlots];
        public double[] SupportW { get; set; } = new double[PointSlots];
    }

    /// <summary>
    /// One longitudinal bar position in a span, with integer codes for diameter, material and ED.
    /// </summary>
    public class StructuralAamoodBar
    {
        public double X;
        public double Y;
        public int Diameter;
        public int Material;
        public int ED;
    }

    public class StructuralAamoodTiePoint
    {
        public double X;
        public double Y;
    }

    /// <summary>
    /// A tie described as an ordered list of 2D points; the list is created with the object and
    /// cannot be replaced, only modified.
    /// </summary>
    public class StructuralAamoodTie
    {
        public List<StructuralAamoodTiePoint> Points { get; } = new List<StructuralAamoodTiePoint>();
    }

    /// <summary>
    /// Per-span data for the Aamood element; its Beams, Bars and Ties lists are read-only
    /// references created here, so facades and callers change their contents in place.
    /// </summary>
    public class StructuralAamoodSpan
    {
        public double Length;
        public int Section;
        public double Cover;
        public List<int> Beams { get; } = new List<int>();
        public int BarsDiameter;
        public int BarsDiameterC;
        public double BarsAmount;
        public double BarsRatio;
        public double BarsDistance;
        public List<StructuralAamoodBar> Bars { get; } = new List<StructuralAamoodBar>();
        public List<StructuralAamoodTie> Ties { get; } = new List<StructuralAamoodTie>();
        public double AsawerDisTop;
        public double AsawerDisMiddle;
        public double AsawerDisBottom;
        public double AsawerSTop;
        public double AsawerSMiddle;
        public double AsawerSBottom;
        public int AsawerDiameter;
    }

    /// <summary>
    /// Per-support data; an element with N spans requests N + 1 of these through SpanNumber.
    /// </summary>
    public class StructuralAamoodSupport
    {
        public int SupportNo;
        public double Width;
    }

    /// <summary>
    /// Aamood element whose real storage is the Spans, Supports, Stirrups and
    /// ReinforcementBarsDraft lists, with the count properties and facade fields giving indexed
    /// access to the fields of the items in those lists.
    /// </summary>
    public class StructuralAamoodElement : IStructuralEntity
    {
        public string Name;
        public int Type;
        public int Location;
        public int Locationd;
        public int Style;
        public int Styled;
        public int DesignLoadMode;
        public int DesignLoadCaseIndex0;
        public int DesignLoadComboIndex0;
        public string DesignLoadName = "";
        public string DesignLoadFormula = "";
        public string DesignModeLabel = "";

        private int _spanNumber;
        /// <summary>
        /// Setting this stores the value and requests Spans sized to it and Supports sized to one
        /// more, e.g. 3 spans asks for 4 supports. Unlike stirrupsNumber, the value is not clamped
        /// at zero and no TrimCount call is made here.
        /// </summary>
        public int SpanNumber
        {
            get => _spanNumber;
            set
            {
                _spanNumber = value;
                LegacyListHelper.EnsureCount(Spans, value, () => new StructuralAamoodSpan());
                LegacyListHelper.EnsureCount(Supports, value + 1, () => new StructuralAamoodSupport());
            }
        }

        public List<StructuralAamoodSpan> Spans { get; } = new List<StructuralAamoodSpan>();
        public List<StructuralAamoodSupport> Supports { get; } = new List<StructuralAamoodSupport>();

        private int _stirrupsNumber;
        /// <summary>
        /// A negative value is stored as 0, e.g. -3 becomes 0; the clamped count is then passed
        /// both to EnsureCount and to TrimCount for the Stirrups list, in that order.
        /// </summary>
        public int stirrupsNumber
        {
            get => _stirrupsNumber;
            set
            {
                _stirrupsNumber = value < 0 ? 0 : value;
                LegacyListHelper.EnsureCount(Stirrups, _stirrupsNumber, () => new StructuralJaezStirrup());
                LegacyListHelper.TrimCount(Stirrups, _stirrupsNumber);
            }
        }

        private int _reinforcementBarNumberD;
        /// <summary>
        /// Same pattern as stirrupsNumber for the draft reinforcement bars: clamp negatives to 0,
        /// then call EnsureCount and TrimCount on ReinforcementBarsDraft with the clamped count.
        /// </summary>
        public int ReinforcementBarNumberD
        {
            get => _reinforcementBarNumberD;
            set
            {
                _reinforcementBarNumberD = value < 0 ? 0 : value;
                LegacyListHelper.EnsureCount(ReinforcementBarsDraft, _reinforcementBarNumberD,
                    () => new StructuralJaezReinforcementBarDraft());
                LegacyListHelper.TrimCount(ReinforcementBarsDraft, _reinforcementBarNumberD);
            }
        }

        /// <summary>
        /// Read-only list references; the count setters and Ensure methods change their contents
        /// but never swap the list objects, so the facades built in the constructor keep working on
        /// the same lists.
        /// </summary>
        public List<StructuralJaezStirrup> Stirrups { get; } = new List<StructuralJaezStirrup>();
        public List<StructuralJaezReinforcementBarDraft> ReinforcementBarsDraft { get; } = new List<StructuralJaezReinforcementBarDraft>();

        /// <summary>
        /// Facade fields assigned once in the constructor; each one receives this element and, for
        /// the lambda-based ones, a getter and setter for a single field of a span, support, bar,
        /// stirrup, point or draft bar.
        /// </summary>
        public AamoodSpanDoubleFacade SpanLength;
        public AamoodSpanIntFacade SpanSection;
        public AamoodSpanDoubleFacade SpanCover;
        public AamoodSpanBeamsNumberFacade SpanBeamsNumber;
        public AamoodSpanBeamsFacade SpanBeams;
        public AamoodSupportIntFacade SupportNO;
        public AamoodSupportDoubleFacade SupportWeidth;
        public AamoodSpanBarsNumberFacade BarsNumber;
        public AamoodSpanIntFacade BarsDiameter;
        public AamoodSpanIntFacade BarsDiameterC;
        public AamoodSpanDoubleFacade BarsAmount;
        public AamoodSpanDoubleFacade BarsDistance;
        public AamoodSpanDoubleFacade BarsRatio;
        public AamoodSpanBarDouble2DFacade BarXR;
        public AamoodSpanBarDouble2DFacade BarYR;
        public AamoodSpanBarInt2DFacade BarDiR;
        public AamoodSpanBarInt2DFacade BarMaterial;
        public AamoodSpanBarInt2DFacade BarED;
        public AamoodAsawerNumberFacade AsawerNumber;
        public AamoodSpanIntFacade AsawerDiameter;
        public AamoodAsawerDouble3DFacade AsawerX;
        public AamoodAsawerDouble3DFacade AsawerY;
        public AamoodSpanDoubleFacade AsawerDisTop;
        public AamoodSpanDoubleFacade AsawerDisMiddle;
        public AamoodSpanDoubleFacade AsawerDisBottom;
        public AamoodSpanDoubleFacade AsawerSTop;
        public AamoodSpanDoubleFacade AsawerSMiddle;
        public AamoodSpanDoubleFacade AsawerSBottom;
        public AamoodStirrupIntFacade stirrupInNum;
        public AamoodStirrupIntFacade stirrupInGroupSub;
        public AamoodStirrupIntFacade stirrupInGroup;
        public AamoodStirrupIntFacade stirrupInSpan;
        public AamoodStirrupIntFacade stirrupDiameter;
        public AamoodStirrupIntFacade stirrupPointNumbers;
        public AamoodStirrupPointDouble2DFacade stirrupPointXR;
        public AamoodStirrupPointDouble2DFacade stirrupPointYR;
        public AamoodStirrupPointDouble2DFacade stirrupPointZR;
        public AamoodReinforcementDraftPointNumbersFacade ReinforcementPointNumbersD;
        public AamoodReinforcementDraftPointDouble2DFacade ReinforcementPointXRD;
        public AamoodReinforcementDraftPointDouble2DFacade ReinforcementPointYRD;
        public AamoodReinforcementDraftPointDouble2DFacade ReinforcementPointZRD;
        public AamoodReinforcementDraftIntFacade ReinforcementKindD;
        public AamoodReinforcementDraftIntFacade ReinforcementInGroupD;
        public AamoodReinforcementDraftIntFacade ReinforcementDiameterD;
        public int Index { get; set; }

        /// <summary>
        /// Wires every facade to this instance. Because the lambdas act on whatever item the facade
        /// passes in rather than on captured objects, they read and write the current list entries
        /// even after the count setters have changed the lists.
        /// </summary>
        public StructuralAamoodElement()
        {
            SpanLength = new AamoodSpanDoubleFacade(this,
                s => s.Length,
                (s, v) => s.Length = v);
            SpanSection = new AamoodSpanIntFacade(this,
                s => s.Section,
                (s, v) => s.Section = v);
            SpanCover = new AamoodSpanDoubleFacade(this,
                s => s.Cover,
                (s, v) => s.Cover = v);
            // Built with only the element and no getter or setter lambdas.
            SpanBeamsNumber = new AamoodSpanBeamsNumberFacade(this);
            SpanBeams = new AamoodSpanBeamsFacade(this);
            SupportNO = new AamoodSupportIntFacade(this,
                s => s.SupportNo,
                (s, v) => s.SupportNo = v);
            SupportWeidth = new AamoodSupportDoubleFacade(this,
                s => s.Width,
                (s, v) => s.Width = v);
            // Built with only the element and no lambdas, like SpanBeamsNumber.
            BarsNumber = new AamoodSpanBarsNumberFacade(this);
            BarsDiameter = new AamoodSpanIntFacade(this,
                s => s.BarsDiameter,
                (s, v) => s.BarsDiameter = v);
            BarsDiameterC = new AamoodSpanIntFacade(this,
                s => s.BarsDiameterC,
                (s, v) => s.BarsDiameterC = v);
            BarsAmount = new AamoodSpanDoubleFacade(this,
                s => s.BarsAmount,
                (s, v) => s.BarsAmount = v);
            BarsDistance = new AamoodSpanDoubleFacade(this,
                s => s.BarsDistance,
                (s, v) => s.BarsDistance = v);
            BarsRatio = new AamoodSpanDoubleFacade(this,
                s => s.BarsRatio,
                (s, v) => s.BarsRatio = v);
            // The bar facades get lambdas over a StructuralAamoodBar, one for each bar field:
            // position X and Y, Diameter, Material and ED.
            BarXR = new AamoodSpanBarDouble2DFacade(this, b => b.X, (b, v) => b.X = v);
            BarYR = new AamoodSpanBarDouble2DFacade(this, b => b.Y, (b, v) => b.Y = v);
            BarDiR = new AamoodSpanBarInt2DFacade(this, b => b.Diameter, (b, v) => b.Diameter = v);
            BarMaterial = new AamoodSpanBarInt2DFacade(this, b => b.Material, (b, v) => b.Material = v);
            BarED = new AamoodSpanBarInt2DFacade(this, b => b.ED, (b, v) => b.ED = v);
            // Built with only the element, like the other number facades that take no lambdas.
            AsawerNumber = new AamoodAsawerNumberFacade(this);
            AsawerDiameter = new AamoodSpanIntFacade(this,
                s => s.AsawerDiameter,
                (s, v) => s.AsawerDiameter = v);
            // The same facade type serves both coordinates; the isX argument is the only
            // difference between AsawerX and AsawerY.
            AsawerX = new AamoodAsawerDouble3DFacade(this, isX: true);
            AsawerY = new AamoodAsawerDouble3DFacade(this, isX: false);
            AsawerDisTop = new AamoodSpanDoubleFacade(this,
                s => s.AsawerDisTop,
                (s, v) => s.AsawerDisTop = v);
            AsawerDisMiddle = new AamoodSpanDoubleFacade(this,
                s => s.AsawerDisMiddle,
                (s, v) => s.AsawerDisMiddle = v);
            AsawerDisBottom = new AamoodSpanDoubleFacade(this,
                s => s.AsawerDisBottom,
                (s, v) => s.AsawerDisBottom = v);
            AsawerSTop = new AamoodSpanDoubleFacade(this,
                s => s.AsawerSTop,
                (s, v) => s.AsawerSTop = v);
            AsawerSMiddle = new AamoodSpanDoubleFacade(this,
                s => s.AsawerSMiddle,
                (s, v) => s.AsawerSMiddle = v);
            AsawerSBottom = new AamoodSpanDoubleFacade(this,
                s => s.AsawerSBottom,
                (s, v) => s.AsawerSBottom = v);
            stirrupInNum = new AamoodStirrupIntFacade(this,
                s => s.InNum,
                (s, v) => s.InNum = v);
            stirrupInGroupSub = new AamoodStirrupIntFacade(this,
                s => s.InGroupSub,
                (s, v) => s.InGroupSub = v);
            stirrupInGroup = new AamoodStirrupIntFacade(this,
                s => s.InGroup,
                (s, v) => s.InGroup = v);
            stirrupInSpan = new AamoodStirrupIntFacade(this,
                s => s.InSpan,
                (s, v) => s.InSpan = v);
            stirrupDiameter = new AamoodStirrupIntFacade(this,
                s => s.Diameter,
                (s, v) => s.Diameter = v);
            // The getter reports the stirrup's current Points.Count. The setter calls EnsureCount
            // then TrimCount on that stirrup's point list with the given number, using new
            // StructuralJaezPoint3D objects as filler.
            stirrupPointNumbers = new AamoodStirrupIntFacade(this,
                s => s.Points.Count,
                (s, n) =>
                {
                    LegacyListHelper.EnsureCount(s.Points, n, () => new StructuralJaezPoint3D());
                    LegacyListHelper.TrimCount(s.Points, n);
                });
            stirrupPointXR = new AamoodStirrupPointDouble2DFacade(this,
                p => p.X,
                (p, v) => p.X = v);
            stirrupPointYR = new AamoodStirrupPointDouble2DFacade(this,
                p => p.Y,
                (p, v) => p.Y = v);
            stirrupPointZR = new AamoodStirrupPointDouble2DFacade(this,
                p => p.Z,
                (p, v) => p.Z = v);
            // Built with only the element, with no lambdas.
            ReinforcementPointNumbersD = new AamoodReinforcementDraftPointNumbersFacade(this);
            ReinforcementPointXRD = new AamoodReinforcementDraftPointDouble2DFacade(this,
                p => p.X,
                (p, v) => p.X = v);
            ReinforcementPointYRD = new AamoodReinforcementDraftPointDouble2DFacade(this,
                p => p.Y,
                (p, v) => p.Y = v);
            ReinforcementPointZRD = new AamoodReinforcementDraftPointDouble2DFacade(this,
                p => p.Z,
                (p, v) => p.Z = v);
            // The draft-bar facades act on a StructuralJaezReinforcementBarDraft, reading and
            // writing its Kind, InGroup and Diameter fields.
            ReinforcementKindD = new AamoodReinforcementDraftIntFacade(this,
                b => b.Kind,
                (b, v) => b.Kind = v);
            ReinforcementInGroupD = new AamoodReinforcementDraftIntFacade(this,
                b => b.InGroup,
                (b, v) => b.InGroup = v);
            ReinforcementDiameterD = new AamoodReinforcementDraftIntFacade(this,
                b => b.Diameter,
                (b, v) => b.Diameter = v);
        }

        /// <summary>
        /// Passes the caller's legacy index to EnsureCount on Spans, then returns the entry at the
        /// position JaezAamoodLegacyIndex.ToZeroBased gives for that same index. The facades reach
        /// span data through this path.
        /// </summary>
        internal StructuralAamoodSpan EnsureSpan(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Spans, legacyIndex, () => new StructuralAamoodSpan());
            return Spans[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same pattern as EnsureSpan, applied to the Supports list.
        /// </summary>
        internal StructuralAamoodSupport EnsureSupport(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Supports, legacyIndex, () => new StructuralAamoodSupport());
            return Supports[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same pattern as EnsureSpan, applied to the Stirrups list. Unlike the stirrupsNumber
        /// setter, it calls no TrimCount and does not update _stirrupsNumber.
        /// </summary>
        internal StructuralJaezStirrup EnsureStirrup(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Stirrups, legacyIndex, () => new StructuralJaezStirrup());
            return Stirrups[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same pattern as EnsureSpan, applied to ReinforcementBarsDraft; _reinforcementBarNumberD
        /// is left unchanged here.
        /// </summary>
        internal StructuralJaezReinforcementBarDraft EnsureReinforcementBarDraft(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(ReinforcementBarsDraft, legacyIndex, () => new StructuralJaezReinforcementBarDraft());
            return ReinforcementBarsDraft[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }
    }

    /// <summary>
    /// One layer of a wall section; Function defaults to an empty string and the numeric fields to
    /// zero.
    /// </summary>
    public class StructuralArchWallLayer
    {
        public string Function { get; set; } = string.Empty;
        public int MaterialIndex { get; set; }
        public double Thickness { get; set; }
        public int Structural { get; set; }
    }

    /// <summary>
    /// Editable copy of a wall section's values, held separately so edits can be made without
    /// touching the live fields until CopyDraftToLive is called.
    /// </summary>
    public class StructuralArchWallSectionDraft
    {
        public string Name { get; set; } = string.Empty;
        public double Weight { get; set; }
        public double Height { get; set; }
        public int LayersNumber { get; set; }
        public double AllThickness { get; set; }
        public double TotalThickness { get; set; }
        public List<StructuralArchWallLayer> Layers { get; } = new List<StructuralArchWallLayer>();
    }

    /// <summary>
    /// Wall section with live values and a Draft holding a second set of the same fields; Draft
    /// itself cannot be replaced, only filled by the copy methods.
    /// </summary>
    public class StructuralArchWallSection : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public double Weight { get; set; }
        public double Height { get; set; }
        public int LayersNumber { get; set; }
        public List<StructuralArchWallLayer> Layers { get; } = new List<StructuralArchWallLayer>();
        public double AllThickness { get; set; }
        public double TotalThickness { get; set; }
        public StructuralArchWallSectionDraft Draft { get; } = new StructuralArchWallSectionDraft();

        /// <summary>
        /// Copies each live scalar into Draft, then rebuilds Draft.Layers from Layers with new
        /// layer objects. This means a later edit to a draft layer does not change the live layer
        /// it came from.
        /// </summary>
        public void CopyLiveToDraft()
        {
            Draft.Name = Name;
            Draft.Weight = Weight;
            Draft.Height = Height;
            Draft.LayersNumber = LayersNumber;
            Draft.AllThickness = AllThickness;
            Draft.TotalThickness = TotalThickness;
            CopyLayers(Layers, Draft.Layers);
        }

        /// <summary>
        /// Reverse of CopyLiveToDraft: overwrites every live value and rebuilds Layers from
        /// Draft.Layers. Any live layer edits made since the last copy are lost.
        /// </summary>
        public void CopyDraftToLive()
        {
            Name = Draft.Name;
            Weight = Draft.Weight;
            Height = Draft.Height;
            LayersNumber = Draft.LayersNumber;
            AllThickness = Draft.AllThickness;
            TotalThickness = Draft.TotalThickness;
            CopyLayers(Draft.Layers, Layers);
        }

        /// <summary>
        /// Copies another section's draft, not its live values, into this section's draft and
        /// leaves this section's live fields untouched. A null argument returns without changing
        /// anything.
        /// </summary>
        public void CopyDraftFrom(StructuralArchWallSection other)
        {
            if (other == null)
                return;

            Draft.Name = other.Draft.Name;
            Draft.Weight = other.Draft.Weight;
            Draft.Height = other.Draft.Height;
            Draft.LayersNumber = other.Draft.LayersNumber;
            Draft.AllThickness = other.Draft.AllThickness;
            Draft.TotalThickness = other.Draft.TotalThickness;
            CopyLayers(other.Draft.Layers, Draft.Layers);
        }

        /// <summary>
        /// Replaces dest's contents with fresh copies of source's layers. A null dest does nothing.
        /// A null source still clears dest, leaving it empty. A null entry in source becomes a
        /// layer with an empty Function and zeros, e.g. source [L1, null] gives dest [copy of L1,
        /// blank layer].
        /// </summary>
        private static void CopyLayers(List<StructuralArchWallLayer> source, List<StructuralArchWallLayer> dest)
        {
            if (dest == null)
                return;

            dest.Clear();
            if (source == null)
                return;

            for (var i = 0; i < source.Count; i++)
            {
                var s = source[i];
                dest.Add(new StructuralArchWallLayer
                {
                    Function = s?.Function ?? string.Empty,
                    MaterialIndex = s?.MaterialIndex ?? 0,
                    Thickness = s?.Thickness ?? 0,
                    Structural = s?.Structural ?? 0
                });
            }
        }
    }

    /// <summary>
    /// Shell arch element with point data in parallel arrays that start at 50 slots, and a list of
    /// group indices whose size is kept through GroupInCount.
    /// </summary>
    public class StructuralShellArchElement : IStructuralEntity
    {
        public int Index { get; set; }
        /// <summary>
        /// Count stored separately from the 50-slot point arrays; nothing here checks it against
        /// their length.
        /// </summary>
        public int PointNumbers { get; set; }

        public double[] PointXReal { get; set; } = new double[50];
        public double[] PointYReal { get; set; } = new double[50];
        public double[] PointZReal { get; set; } = new double[50];
        public int SectionIndex { get; set; }
        public int[] PointSelected { get; set; } = new int[50];
        public int Inversed { get; set; }
        public int Visible { get; set; }
        public int GroupIndex { get; set; }

        /// <summary>
        /// Settable, so it may be set to null; GroupInCount handles that case in both its getter
        /// and its setter.
        /// </summary>
        public List<int> GroupInIndices { get; set; } = new List<int>();

        /// <summary>
        /// The getter returns 0 for a null list. The setter creates the list if it is null, appends
        /// zeros or removes from the end until the count matches. For example, 3 entries set to 5
        /// gains two zeros, and set to 1 loses the last two. A negative value empties the list.
        /// </summary>
        public int GroupInCount
        {
            get => GroupInIndices == null ? 0 : GroupInIndices.Count;
            set
            {
                if (GroupInIndices == null)
                    GroupInIndices = new List<int>();

                while (GroupInIndices.Count < value)
                    GroupInIndices.Add(0);

                while (GroupInIndices.Count > value && GroupInIndices.Count > 0)
                    GroupInIndices.RemoveAt(GroupInIndices.Count - 1);
            }
        }

        /// <summary>
        /// Each read builds a new StructuralShellArchGroupInSlots over this element, so callers get
        /// a fresh wrapper every time rather than a stored one.
        /// </summary>
        public StructuralShellArchGroupInSlots GroupIn => new StructuralShellArchGroupInSlots(this);

        public int Selected { get; set; }
        public int[] PointX2d { get; set; } = new int[50];
        public int[] PointY2d { get; set; } = new int[50];
        public int[] PointX3d { get; set; } = new int[50];
        public int[] PointY3d { get; set; } = new int[50];
        /// <summary>
        /// Stored as float, unlike the double real coordinates and the int 2D and 3D coordinates
        /// beside it.
        /// </summary>
        public float[] PointXelev { get; set; } = new float[50];
        public float[] PointYelev { get; set; } = new float[50];
        public int In2d { get; set; }
        public int InElev { get; set; }
        public int RoofClipHasIntent { get; set; }
        public double RoofClipTopZ1 { get; set; }
        public double RoofClipTopZ2 { get; set; }
        public int LevelBound { get; set; }
        public int BottomStory { get; set; }
        public int TopStory { get; set; }
        public double BottomOffset { get; set; }
        public double TopOffset { get; set; }
    }
}
