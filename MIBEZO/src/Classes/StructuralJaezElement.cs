/*
 * Stores one structural element as parallel lists of spans, supports, stirrups, reinforcement bars
 * and draft bars, and exposes that data through facade objects that read and write single fields
 * inside the list items. The count properties grow the lists by calling
 * LegacyListHelper.EnsureCount whenever a count is assigned. The constructor binds every facade to
 * this instance along with getter and setter lambdas, and those lambdas decide which field each
 * facade touches. The internal Ensure* methods give facades and callers one pattern: grow a list
 * to fit a legacy index, then return the item at the converted position.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Each facade below holds a reference to this instance, so facades read the live lists rather
    /// than copies taken at construction.
    /// </summary>
    public class StructuralJaezElement : IStructuralEntity
    {
        public string Name;
        public int Type;
        public int SectionNumber;
        public int DesignLoadMode;
        public int DesignLoadCaseIndex0;
        public int DesignLoadComboIndex0;

        /// <summary>
        /// Plain auto-property with no link to the lists or the counters, so assigning it changes
        /// nothing else on the element.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The backing field keeps the value exactly as assigned, and the getter returns it rather
        /// than Spans.Count, so the two can drift apart if the lists are edited directly.
        /// </summary>
        private int _spanNumber = 0;
        /// <summary>
        /// Sizes two lists from one number: Spans gets value items and Supports gets value + 1,
        /// since every span sits between two supports. For example, SpanNumber = 3 asks for 3 spans
        /// and 4 supports. Only EnsureCount is called here, never TrimCount.
        /// </summary>
        public int SpanNumber { get => _spanNumber; set { _spanNumber = value; LegacyListHelper.EnsureCount(Spans, value, () => new StructuralJaezSpan()); LegacyListHelper.EnsureCount(Supports, value + 1, () => new StructuralJaezSupport()); } }

        private int _stirrupsNumber = 0;
        /// <summary>
        /// Same pattern as SpanNumber but for Stirrups alone; the lowercase name is the public
        /// member name and must stay as written for existing callers.
        /// </summary>
        public int stirrupsNumber { get => _stirrupsNumber; set { _stirrupsNumber = value; LegacyListHelper.EnsureCount(Stirrups, value, () => new StructuralJaezStirrup()); } }

        private int _reinforcementBarNumber = 0;
        /// <summary>
        /// Sizes ReinforcementBars through EnsureCount with a factory for new bars; the stored
        /// count is returned by the getter whatever the list length is.
        /// </summary>
        public int ReinforcementBarNumber { get => _reinforcementBarNumber; set { _reinforcementBarNumber = value; LegacyListHelper.EnsureCount(ReinforcementBars, value, () => new StructuralJaezReinforcementBar()); } }

        private int _reinforcementBarNumberD = 0;
        /// <summary>
        /// Mirrors ReinforcementBarNumber for the separate ReinforcementBarsDraft list, so draft
        /// bars and ordinary bars are counted and grown independently.
        /// </summary>
        public int ReinforcementBarNumberD { get => _reinforcementBarNumberD; set { _reinforcementBarNumberD = value; LegacyListHelper.EnsureCount(ReinforcementBarsDraft, value, () => new StructuralJaezReinforcementBarDraft()); } }

        /// <summary>
        /// Both similarity counters start at 1 instead of the int default of 0.
        /// </summary>
        public int SimilarStories = 1;
        public int SimilarBeams = 1;
        /// <summary>
        /// The three design strings start empty rather than null, so readers can use them without a
        /// null check.
        /// </summary>
        public string DesignLoadName = "";
        public string DesignLoadFormula = "";
        public string DesignModeLabel = "";
        /// <summary>
        /// All list properties are get-only and created by their initializers; they run before the
        /// constructor body, so Spans and the other lists already exist when the facades receive
        /// this.
        /// </summary>
        public List<StructuralJaezSpan> Spans { get; } = new List<StructuralJaezSpan>();
        public List<StructuralJaezSupport> Supports { get; } = new List<StructuralJaezSupport>();
        /// <summary>
        /// SectionDistances and AnyStarts are not touched by any count setter here, so nothing in
        /// this class sizes them.
        /// </summary>
        public List<double> SectionDistances { get; } = new List<double>();
        public List<int> AnyStarts { get; } = new List<int>();
        public List<StructuralJaezStirrup> Stirrups { get; } = new List<StructuralJaezStirrup>();
        public List<StructuralJaezReinforcementBar> ReinforcementBars { get; } = new List<StructuralJaezReinforcementBar>();
        public List<StructuralJaezReinforcementBarDraft> ReinforcementBarsDraft { get; } = new List<StructuralJaezReinforcementBarDraft>();

        /// <summary>
        /// Facades from here down are assigned only in the constructor; they are public mutable
        /// fields, so reassigning one replaces the accessor callers see for that field.
        /// </summary>
        public JaezSectionDisFacade SectionDis;
        public JaezSpanDoubleFacade SpanLength;
        public JaezSpanIntFacade SpanSection;
        public JaezSpanDoubleFacade SpanCoverTop;
        public JaezSpanDoubleFacade SpanCoverBottom;
        public JaezSpanDoubleFacade SpanCoverLeft;
        public JaezSpanDoubleFacade SpanCoverRight;
        public JaezSpanBeamsNumberFacade SpanBeamsNumber;
        public JaezSpanBeamsFacade SpanBeams;
        public JaezSupportIntFacade SupportNO;
        public JaezSupportDoubleFacade SupportWeidth;
        public JaezAnyStartFacade anystart;

        /// <summary>
        /// The shear facades reach into each span's shear data, and the Double2D ones take a second
        /// index c into the Dis, Z1 or Z2 arrays.
        /// </summary>
        public JaezSpanShearDouble2DFacade SpanShearDis;
        public JaezSpanShearXFacade SpanShearX;
        public JaezSpanShearDouble2DFacade SpanShearZ1;
        public JaezSpanShearDouble2DFacade SpanShearZ2;

        /// <summary>
        /// Each Count facade receives only a selector for a group list, while each Field facade
        /// gets the same selector plus a getter and setter for one field of a group entry.
        /// </summary>
        public JaezSpanLongBarGroupCountFacade BarsSpUpGR;
        public JaezSpanLongBarGroupFieldFacade BarsSpUpNo;
        public JaezSpanLongBarGroupFieldFacade BarsSpUpD;
        public JaezSpanLongBarGroupFieldFacade BarsSpUpKi;
        public JaezSpanLongBarGroupCountFacade BarsSpDnGR;
        public JaezSpanLongBarGroupFieldFacade BarsSpDnNo;
        public JaezSpanLongBarGroupFieldFacade BarsSpDnD;
        public JaezSpanLongBarGroupFieldFacade BarsSpDnKi;

        /// <summary>
        /// Same count-plus-fields layout as the span bar facades, but the selectors reach BarsUp
        /// and BarsDown on a support.
        /// </summary>
        public JaezSupportLongBarGroupCountFacade BarsSuUpGR;
        public JaezSupportLongBarGroupFieldFacade BarsSuUpNo;
        public JaezSupportLongBarGroupFieldFacade BarsSuUpD;
        public JaezSupportLongBarGroupFieldFacade BarsSuUpKi;
        public JaezSupportLongBarGroupCountFacade BarsSuDnGR;
        public JaezSupportLongBarGroupFieldFacade BarsSuDnNo;
        public JaezSupportLongBarGroupFieldFacade BarsSuDnD;
        public JaezSupportLongBarGroupFieldFacade BarsSuDnKi;

        /// <summary>
        /// Left and right shear groups on a support each have a count facade and four field
        /// facades; the span shear group further down uses the same five-facade layout.
        /// </summary>
        public JaezSupportShearBarGroupCountFacade ShearBarsSuLGR;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuLNo;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuLD;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuLDis;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuLKi;
        public JaezSupportShearBarGroupCountFacade ShearBarsSuRGR;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuRNo;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuRD;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuRDis;
        public JaezSupportShearBarGroupFieldFacade ShearBarsSuRKi;
        public JaezSpanShearBarGroupCountFacade ShearBarsSpGR;
        public JaezSpanShearBarGroupFieldFacade ShearBarsSpNo;
        public JaezSpanShearBarGroupFieldFacade ShearBarsSpD;
        public JaezSpanShearBarGroupFieldFacade ShearBarsSpDis;
        public JaezSpanShearBarGroupFieldFacade ShearBarsSpKi;

        /// <summary>
        /// The first six stirrup facades share one type and differ only in the lambdas passed to
        /// them in the constructor.
        /// </summary>
        public JaezStirrupIntFacade stirrupInNum;
        public JaezStirrupIntFacade stirrupInGroupSub;
        public JaezStirrupIntFacade stirrupInGroup;
        public JaezStirrupIntFacade stirrupInSpan;
        public JaezStirrupIntFacade stirrupDiameter;
        public JaezStirrupIntFacade stirrupPointNumbers;
        public JaezStirrupPointDouble2DFacade stirrupPointXR;
        public JaezStirrupPointDouble2DFacade stirrupPointYR;
        public JaezStirrupPointDouble2DFacade stirrupPointZR;

        /// <summary>
        /// Point coordinate facades share one type per list, with the X, Y or Z lambdas choosing
        /// the coordinate.
        /// </summary>
        public JaezReinforcementIntFacade ReinforcementKind;
        public JaezReinforcementPointNumbersFacade ReinforcementPointNumbers;
        public JaezReinforcementIntFacade ReinforcementLevel;
        public JaezReinforcementIntFacade ReinforcementInSpan;
        public JaezReinforcementPointDouble2DFacade ReinforcementPointXR;
        public JaezReinforcementPointDouble2DFacade ReinforcementPointYR;
        public JaezReinforcementPointDouble2DFacade ReinforcementPointZR;
        public JaezReinforcementAngelFacade ReinforcementAngel;
        public JaezReinforcementPartLengthFacade ReinforcementPartLength;
        public JaezReinforcementIntFacade ReinforcementDiameter;
        public JaezReinforcementIntFacade ReinforcementNumber;

        /// <summary>
        /// The draft facades mirror the ordinary reinforcement ones but go through the
        /// ReinforcementBarsDraft list.
        /// </summary>
        public JaezReinforcementDraftPointNumbersFacade ReinforcementPointNumbersD;
        public JaezReinforcementDraftPointDouble2DFacade ReinforcementPointXRD;
        public JaezReinforcementDraftPointDouble2DFacade ReinforcementPointYRD;
        public JaezReinforcementDraftPointDouble2DFacade ReinforcementPointZRD;
        public JaezReinforcementDraftIntFacade ReinforcementKindD;
        public JaezReinforcementDraftIntFacade ReinforcementInGroupD;
        public JaezReinforcementDraftIntFacade ReinforcementDiameterD;

        /// <summary>
        /// Builds every facade in one place, so adding a field to a span, support, stirrup or bar
        /// means adding its facade field above and a matching line here.
        /// </summary>
        public StructuralJaezElement()
        {
            SectionDis = new JaezSectionDisFacade(this);
            // Span facades of one type are told apart only by the lambda pair: the first lambda
            // reads a span field and the second writes it.
            SpanLength = new JaezSpanDoubleFacade(this, s => s.Length, (s, v) => s.Length = v);
            SpanSection = new JaezSpanIntFacade(this, s => s.Section, (s, v) => s.Section = v);
            SpanCoverTop = new JaezSpanDoubleFacade(this, s => s.CoverTop, (s, v) => s.CoverTop = v);
            SpanCoverBottom = new JaezSpanDoubleFacade(this, s => s.CoverBottom, (s, v) => s.CoverBottom = v);
            SpanCoverLeft = new JaezSpanDoubleFacade(this, s => s.CoverLeft, (s, v) => s.CoverLeft = v);
            SpanCoverRight = new JaezSpanDoubleFacade(this, s => s.CoverRight, (s, v) => s.CoverRight = v);
            // SpanBeamsNumber, SpanBeams, anystart and SectionDis receive no lambdas, so the logic
            // that picks their fields lives in their own classes.
            SpanBeamsNumber = new JaezSpanBeamsNumberFacade(this);
            SpanBeams = new JaezSpanBeamsFacade(this);
            SupportNO = new JaezSupportIntFacade(this, s => s.SupportNo, (s, v) => s.SupportNo = v);
            SupportWeidth = new JaezSupportDoubleFacade(this, s => s.Width, (s, v) => s.Width = v);
            anystart = new JaezAnyStartFacade(this);
            // Here the lambdas take a column index c as well and index the span shear's Dis array
            // directly; an out-of-range c fails inside the array access, not in the facade.
            SpanShearDis = new JaezSpanShearDouble2DFacade(this, (sh, c) => sh.Dis[c], (sh, c, v) => sh.Dis[c] = v);
            SpanShearX = new JaezSpanShearXFacade(this);
            SpanShearZ1 = new JaezSpanShearDouble2DFacade(this, (sh, c) => sh.Z1[c], (sh, c, v) => sh.Z1[c] = v);
            SpanShearZ2 = new JaezSpanShearDouble2DFacade(this, (sh, c) => sh.Z2[c], (sh, c, v) => sh.Z2[c] = v);

            // The selector picks which group list on a span the facade works on; BarsSpUp* all
            // pass s => s.BarsSpanUp and BarsSpDn* pass s => s.BarsSpanDown.
            BarsSpUpGR = new JaezSpanLongBarGroupCountFacade(this, s => s.BarsSpanUp);
            // Number, Diameter and Kind facades of one group share the same selector, so they all
            // address entries of the same list.
            BarsSpUpNo = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanUp, g => g.Number, (g, v) => g.Number = v);
            BarsSpUpD = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanUp, g => g.Diameter, (g, v) => g.Diameter = v);
            BarsSpUpKi = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanUp, g => g.Kind, (g, v) => g.Kind = v);
            BarsSpDnGR = new JaezSpanLongBarGroupCountFacade(this, s => s.BarsSpanDown);
            BarsSpDnNo = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanDown, g => g.Number, (g, v) => g.Number = v);
            BarsSpDnD = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanDown, g => g.Diameter, (g, v) => g.Diameter = v);
            BarsSpDnKi = new JaezSpanLongBarGroupFieldFacade(this, s => s.BarsSpanDown, g => g.Kind, (g, v) => g.Kind = v);

            // The support bar facades repeat the span pattern with support selectors, BarsUp for
            // BarsSuUp* and BarsDown for BarsSuDn*.
            BarsSuUpGR = new JaezSupportLongBarGroupCountFacade(this, s => s.BarsUp);
            BarsSuUpNo = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsUp, g => g.Number, (g, v) => g.Number = v);
            BarsSuUpD = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsUp, g => g.Diameter, (g, v) => g.Diameter = v);
            BarsSuUpKi = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsUp, g => g.Kind, (g, v) => g.Kind = v);
            BarsSuDnGR = new JaezSupportLongBarGroupCountFacade(this, s => s.BarsDown);
            BarsSuDnNo = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsDown, g => g.Number, (g, v) => g.Number = v);
            BarsSuDnD = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsDown, g => g.Diameter, (g, v) => g.Diameter = v);
            BarsSuDnKi = new JaezSupportLongBarGroupFieldFacade(this, s => s.BarsDown, g => g.Kind, (g, v) => g.Kind = v);

            // The shear group entries carry a Distance field as well, which gives these groups a
            // Dis facade that the longitudinal bar groups lack.
            ShearBarsSuLGR = new JaezSupportShearBarGroupCountFacade(this, s => s.ShearBarsLeft);
            ShearBarsSuLNo = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsLeft, g => g.Number, (g, v) => g.Number = v);
            ShearBarsSuLD = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsLeft, g => g.Diameter, (g, v) => g.Diameter = v);
            ShearBarsSuLDis = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsLeft, g => g.Distance, (g, v) => g.Distance = v);
            ShearBarsSuLKi = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsLeft, g => g.Kind, (g, v) => g.Kind = v);
            ShearBarsSuRGR = new JaezSupportShearBarGroupCountFacade(this, s => s.ShearBarsRight);
            ShearBarsSuRNo = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsRight, g => g.Number, (g, v) => g.Number = v);
            ShearBarsSuRD = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsRight, g => g.Diameter, (g, v) => g.Diameter = v);
            ShearBarsSuRDis = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsRight, g => g.Distance, (g, v) => g.Distance = v);
            ShearBarsSuRKi = new JaezSupportShearBarGroupFieldFacade(this, s => s.ShearBarsRight, g => g.Kind, (g, v) => g.Kind = v);
            // The span shear group uses the span's ShearBarsSpan list with the same five fields as
            // the support shear groups.
            ShearBarsSpGR = new JaezSpanShearBarGroupCountFacade(this, s => s.ShearBarsSpan);
            ShearBarsSpNo = new JaezSpanShearBarGroupFieldFacade(this, s => s.ShearBarsSpan, g => g.Number, (g, v) => g.Number = v);
            ShearBarsSpD = new JaezSpanShearBarGroupFieldFacade(this, s => s.ShearBarsSpan, g => g.Diameter, (g, v) => g.Diameter = v);
            ShearBarsSpDis = new JaezSpanShearBarGroupFieldFacade(this, s => s.ShearBarsSpan, g => g.Distance, (g, v) => g.Distance = v);
            ShearBarsSpKi = new JaezSpanShearBarGroupFieldFacade(this, s => s.ShearBarsSpan, g => g.Kind, (g, v) => g.Kind = v);

            // The stirrup facades work on the items in Stirrups, reached through this element.
            stirrupInNum = new JaezStirrupIntFacade(this, s => s.InNum, (s, v) => s.InNum = v);
            stirrupInGroupSub = new JaezStirrupIntFacade(this, s => s.InGroupSub, (s, v) => s.InGroupSub = v);
            stirrupInGroup = new JaezStirrupIntFacade(this, s => s.InGroup, (s, v) => s.InGroup = v);
            stirrupInSpan = new JaezStirrupIntFacade(this, s => s.InSpan, (s, v) => s.InSpan = v);
            stirrupDiameter = new JaezStirrupIntFacade(this, s => s.Diameter, (s, v) => s.Diameter = v);
            // The point-count facade reads Points.Count directly instead of a stored number, so it
            // always matches the real list length.
            stirrupPointNumbers = new JaezStirrupIntFacade(this, s => s.Points.Count, (s, n) =>
            {
                // EnsureCount runs before TrimCount with the same n, and new slots are filled with
                // fresh StructuralJaezPoint3D objects.
                LegacyListHelper.EnsureCount(s.Points, n, () => new StructuralJaezPoint3D());
                // Calling TrimCount lets this count be lowered as well as raised, unlike the
                // element-level counters, which call only EnsureCount.
                LegacyListHelper.TrimCount(s.Points, n);
            });
            // The three stirrup coordinate facades use one type and differ only in whether X, Y or
            // Z is read and written.
            stirrupPointXR = new JaezStirrupPointDouble2DFacade(this, p => p.X, (p, v) => p.X = v);
            stirrupPointYR = new JaezStirrupPointDouble2DFacade(this, p => p.Y, (p, v) => p.Y = v);
            stirrupPointZR = new JaezStirrupPointDouble2DFacade(this, p => p.Z, (p, v) => p.Z = v);

            // The ReinforcementInt facades work on items of ReinforcementBars, with the lambdas
            // choosing Kind, Level, InSpan, Diameter or Number.
            ReinforcementKind = new JaezReinforcementIntFacade(this, b => b.Kind, (b, v) => b.Kind = v);
            // Point counts, angles and part lengths get dedicated facade types with no lambdas, so
            // their sizing rules live in those classes.
            ReinforcementPointNumbers = new JaezReinforcementPointNumbersFacade(this);
            ReinforcementLevel = new JaezReinforcementIntFacade(this, b => b.Level, (b, v) => b.Level = v);
            ReinforcementInSpan = new JaezReinforcementIntFacade(this, b => b.InSpan, (b, v) => b.InSpan = v);
            ReinforcementPointXR = new JaezReinforcementPointDouble2DFacade(this, p => p.X, (p, v) => p.X = v);
            ReinforcementPointYR = new JaezReinforcementPointDouble2DFacade(this, p => p.Y, (p, v) => p.Y = v);
            ReinforcementPointZR = new JaezReinforcementPointDouble2DFacade(this, p => p.Z, (p, v) => p.Z = v);
            ReinforcementAngel = new JaezReinforcementAngelFacade(this);
            ReinforcementPartLength = new JaezReinforcementPartLengthFacade(this);
            ReinforcementDiameter = new JaezReinforcementIntFacade(this, b => b.Diameter, (b, v) => b.Diameter = v);
            ReinforcementNumber = new JaezReinforcementIntFacade(this, b => b.Number, (b, v) => b.Number = v);

            // The draft point-count facade is its own type, separate from
            // ReinforcementPointNumbers, so the two bar lists are resized independently.
            ReinforcementPointNumbersD = new JaezReinforcementDraftPointNumbersFacade(this);
            ReinforcementPointXRD = new JaezReinforcementDraftPointDouble2DFacade(this, p => p.X, (p, v) => p.X = v);
            ReinforcementPointYRD = new JaezReinforcementDraftPointDouble2DFacade(this, p => p.Y, (p, v) => p.Y = v);
            ReinforcementPointZRD = new JaezReinforcementDraftPointDouble2DFacade(this, p => p.Z, (p, v) => p.Z = v);
            ReinforcementKindD = new JaezReinforcementDraftIntFacade(this, b => b.Kind, (b, v) => b.Kind = v);
            ReinforcementInGroupD = new JaezReinforcementDraftIntFacade(this, b => b.InGroup, (b, v) => b.InGroup = v);
            ReinforcementDiameterD = new JaezReinforcementDraftIntFacade(this, b => b.Diameter, (b, v) => b.Diameter = v);
        }

        /// <summary>
        /// Grows Spans for the given legacy index and returns the item at its zero-based position,
        /// so facades can write into a span that does not yet exist.
        /// </summary>
        internal StructuralJaezSpan EnsureSpan(int legacyIndex)
        {
            // The count handed to EnsureCount is the legacy index itself, so this helper and
            // JaezAamoodLegacyIndex.ToZeroBased must agree on the numbering or the lookup below
            // would go past the list.
            LegacyListHelper.EnsureCount(Spans, legacyIndex, () => new StructuralJaezSpan());
            // The lookup depends on the growth step above; without it an index beyond the current
            // list would throw.
            return Spans[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Supports follow the same grow-then-index pattern as spans, independent of SpanNumber, so
        /// a large legacy index can make Supports longer than SpanNumber + 1.
        /// </summary>
        internal StructuralJaezSupport EnsureSupport(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Supports, legacyIndex, () => new StructuralJaezSupport());
            return Supports[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Grows Stirrups as needed and returns the stirrup at the converted index; stirrupsNumber
        /// is not updated here.
        /// </summary>
        internal StructuralJaezStirrup EnsureStirrup(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(Stirrups, legacyIndex, () => new StructuralJaezStirrup());
            return Stirrups[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Returns the bar at the converted index after growing ReinforcementBars, and leaves
        /// ReinforcementBarNumber unchanged.
        /// </summary>
        internal StructuralJaezReinforcementBar EnsureReinforcementBar(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(ReinforcementBars, legacyIndex, () => new StructuralJaezReinforcementBar());
            return ReinforcementBars[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }

        /// <summary>
        /// Same grow-then-index pattern for draft bars, and ReinforcementBarNumberD is not changed
        /// here either.
        /// </summary>
        internal StructuralJaezReinforcementBarDraft EnsureReinforcementBarDraft(int legacyIndex)
        {
            LegacyListHelper.EnsureCount(ReinforcementBarsDraft, legacyIndex, () => new StructuralJaezReinforcementBarDraft());
            return ReinforcementBarsDraft[JaezAamoodLegacyIndex.ToZeroBased(legacyIndex)];
        }
    }
}
