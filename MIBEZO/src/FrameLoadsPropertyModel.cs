/*
 * Keeps editable copies of one frame's distributed, point and temperature loads, read through
 * StructuralModelAnalysisBridge by the constructor or ReloadFromModel, along with three new-load
 * drafts meant for every selected frame. The property grid reaches the drafts through collection
 * types that implement ICustomTypeDescriptor and offer one row per draft. Each row hands out a
 * fresh item wrapper over the same draft object, so edits made in the grid write straight into the
 * lists held here. The items convert between display units and stored values: loads go through
 * DisplayUnits, and distances are kept as fractions of this frame's length. ApplyToModel writes
 * the drafts back, commits the frame, then appends the non-zero new loads to each selected frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Draft of one frame's loads for the property grid, and of new loads for all selected frames.
    /// Edits change only the drafts below; the model changes only when ApplyToModel runs.
    /// </summary>
    public class FrameLoadsPropertyModel
    {
        /// <summary>
        /// Frame passed unchanged to every bridge call that concerns the edited frame.
        /// </summary>
        private readonly int f;
        /// <summary>
        /// These lists are handed by reference to the collection wrappers, so an edit made through
        /// the grid lands here without any copy step.
        /// </summary>
        private readonly List<FrameLoadDraft> distributed = new List<FrameLoadDraft>();
        private readonly List<FrameLoadDraft> point = new List<FrameLoadDraft>();
        private readonly List<FrameTempLoadDraft> temperature = new List<FrameTempLoadDraft>();
        // Loads added to every selected frame on apply; a zero value adds nothing.
        private readonly FrameLoadDraft newDistributed = new FrameLoadDraft(true) { Direction = FrameLoadDirections.Gravity };
        /// <summary>
        /// Only Value1 and Distance1 of the new point draft are used when it is applied.
        /// </summary>
        private readonly FrameLoadDraft newPoint = new FrameLoadDraft(false) { Direction = FrameLoadDirections.Gravity };
        // With no pattern chosen (index -1, shown blank) the new temperature load adds nothing.
        private readonly FrameTempLoadDraft newTemperature = new FrameTempLoadDraft { PatternIndex = -1 };

        /// <summary>
        /// The drafts are filled at once, so the grid never shows an empty draft for a frame that
        /// already has loads.
        /// </summary>
        public FrameLoadsPropertyModel(int frameIndex)
        { f = frameIndex; ReloadFromModel(); }

        /// <summary>
        /// Clears and rebuilds all three lists from the bridge, which drops any unapplied edits.
        /// Bridge load indices run from 1 to the count the bridge reports. Distances are stored
        /// exactly as read, and the item wrappers treat them as fractions of the frame length.
        /// </summary>
        public void ReloadFromModel()
        {
            distributed.Clear(); point.Clear(); temperature.Clear();
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(f); i++)
            {
                FrameLoadDraft d = new FrameLoadDraft(true);
                d.PatternIndex = StructuralModelAnalysisBridge.GetFrameLoadDPattern(f, i);
                d.Type = StructuralModelAnalysisBridge.GetFrameLoadDType(f, i);
                d.Direction = StructuralModelAnalysisBridge.GetFrameLoadDDirection(f, i);
                d.Uniform = StructuralModelAnalysisBridge.GetFrameLoadDUniform(f, i);
                d.Value1 = StructuralModelAnalysisBridge.GetFrameLoadDValue1(f, i);
                d.Value2 = StructuralModelAnalysisBridge.GetFrameLoadDValue2(f, i);
                // Value3 and Value4 are forced to 0 and Distance3 and Distance4 mirror Distance2,
                // which matches how ApplyToModel writes them back.
                d.Value3 = 0; d.Value4 = 0;
                d.Distance1 = StructuralModelAnalysisBridge.GetFrameLoadDDistance1(f, i);
                d.Distance2 = StructuralModelAnalysisBridge.GetFrameLoadDDistance2(f, i);
                d.Distance3 = d.Distance2; d.Distance4 = d.Distance2;
                distributed.Add(d);
            }
            // A point load carries one value and one distance, so the other numeric fields keep
            // their defaults.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameLoadPNumber(f); i++)
            {
                FrameLoadDraft p = new FrameLoadDraft(false);
                p.PatternIndex = StructuralModelAnalysisBridge.GetFrameLoadPPattern(f, i);
                p.Type = StructuralModelAnalysisBridge.GetFrameLoadPType(f, i);
                p.Direction = StructuralModelAnalysisBridge.GetFrameLoadPDirection(f, i);
                p.Value1 = StructuralModelAnalysisBridge.GetFrameLoadPValue(f, i);
                p.Distance1 = StructuralModelAnalysisBridge.GetFrameLoadPDistance(f, i);
                point.Add(p);
            }
            // IncludeJointTemperatures is kept as an int, and the item wrapper reads any non-zero
            // value as Yes.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameLoadTNumber(f); i++)
            {
                FrameTempLoadDraft t = new FrameTempLoadDraft();
                t.PatternIndex = StructuralModelAnalysisBridge.GetFrameLoadTPattern(f, i);
                t.UniformTemperatureChange = StructuralModelAnalysisBridge.GetFrameLoadTUniform(f, i);
                t.IncludeJointTemperatures = StructuralModelAnalysisBridge.GetFrameLoadTIncludeJointTemperatures(f, i);
                temperature.Add(t);
            }
        }

        /// <summary>
        /// Each kind is written by first setting the frame's count to the draft count and then
        /// writing loads 1 to Count in list order. The count of frame f must be current before the
        /// selected-frame pass below, because that pass computes its append index from the count of
        /// each frame, f included.
        /// </summary>
        public void ApplyToModel()
        {
            StructuralModelAnalysisBridge.SetFrameLoadDNumber(f, distributed.Count);
            for (int i = 0; i < distributed.Count; i++)
            {
                int idx = i + 1; FrameLoadDraft d = distributed[i];
                StructuralModelAnalysisBridge.SetFrameDistributedLoad(f, idx, d.PatternIndex, d.Type, d.Direction, 0, d.Uniform, d.Value1, d.Value2, 0, 0, d.Distance1, d.Distance2, d.Distance2, d.Distance2);
            }
            StructuralModelAnalysisBridge.SetFrameLoadPNumber(f, point.Count);
            for (int i = 0; i < point.Count; i++)
            {
                int idx = i + 1; FrameLoadDraft p = point[i];
                StructuralModelAnalysisBridge.SetFramePointLoad(f, idx, p.PatternIndex, p.Type, p.Direction, 0, p.Value1, p.Distance1);
            }
            StructuralModelAnalysisBridge.SetFrameLoadTNumber(f, temperature.Count);
            for (int i = 0; i < temperature.Count; i++)
            {
                int idx = i + 1; FrameTempLoadDraft t = temperature[i];
                StructuralModelAnalysisBridge.SetFrameTemperatureLoad(f, idx, t.PatternIndex, t.UniformTemperatureChange, t.IncludeJointTemperatures);
            }
            // Frame f is committed before the new loads are added, so if f is also selected it is
            // committed a second time after the append.
            StructuralModelMutationService.CommitFrame(f);
            // The new loads go after the existing ones of every selected frame. Their distances
            // are held as fractions of this frame's length; each frame takes the typed distance on
            // its own length.
            for (int s = 1; s <= StructuralModelAnalysisBridge.GetFrameCount(); s++)
            {
                if (StructuralModelAnalysisBridge.GetFrameSelected(s) != 1) continue;
                FrameLoadDraft d = newDistributed, p = newPoint; FrameTempLoadDraft t = newTemperature;
                // Example: if this frame is 4 long and a selected frame is 8, a typed distance of
                // 1 is stored as 0.25, k is 0.5, and 0.125 is written, which is 1 on the longer
                // frame. A selected frame of zero length gets k = 0, so all its distances become
                // 0.
                double length = StructuralModelAnalysisBridge.GetFrameLength(s), k = length == 0 ? 0 : FrameLength / length;
                // A new distributed load is added only if Uniform, Value1 or Value2 is non-zero.
                // The new drafts keep their values after apply, so each further call adds them
                // again.
                if (d.Uniform != 0 || d.Value1 != 0 || d.Value2 != 0)
                    StructuralModelAnalysisBridge.SetFrameDistributedLoad(s, StructuralModelAnalysisBridge.GetFrameLoadDNumber(s) + 1, d.PatternIndex, d.Type, d.Direction, 0, d.Uniform, d.Value1, d.Value2, 0, 0, d.Distance1 * k, d.Distance2 * k, d.Distance2 * k, d.Distance2 * k);
                if (p.Value1 != 0)
                    StructuralModelAnalysisBridge.SetFramePointLoad(s, StructuralModelAnalysisBridge.GetFrameLoadPNumber(s) + 1, p.PatternIndex, p.Type, p.Direction, 0, p.Value1, p.Distance1 * k);
                // A temperature load needs both a chosen pattern (index 0 or more) and a non-zero
                // change.
                if (t.PatternIndex >= 0 && t.UniformTemperatureChange != 0)
                    StructuralModelAnalysisBridge.SetFrameTemperatureLoad(s, StructuralModelAnalysisBridge.GetFrameLoadTNumber(s) + 1, t.PatternIndex, t.UniformTemperatureChange, t.IncludeJointTemperatures);
                StructuralModelMutationService.CommitFrame(s);
            }
        }

        /// <summary>
        /// Read from the bridge on every access, so unit conversions always use the frame's current
        /// length.
        /// </summary>
        internal double FrameLength { get { return StructuralModelAnalysisBridge.GetFrameLength(f); } }

        /// <summary>
        /// A new wrapper is built on each read; it holds no state beyond the shared list, and the
        /// true flag makes its rows show as D1, D2 and so on.
        /// </summary>
        [LangCategory("Loads", "الحمولات", "Нагрузки"), LangDisplayName("Distributed", "موزعة", "Распределенные"), TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public FrameLoadCollection Distributed { get { return new FrameLoadCollection(this, distributed, true); } }
        [LangCategory("Loads", "الحمولات", "Нагрузки"), LangDisplayName("Point", "نقطية", "Сосредоточенные"), TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public FrameLoadCollection Point { get { return new FrameLoadCollection(this, point, false); } }
        [LangCategory("Loads", "الحمولات", "Нагрузки"), LangDisplayName("Temperature", "حرارة", "Температура"), TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public FrameTempLoadCollection Temperature { get { return new FrameTempLoadCollection(temperature); } }
        /// <summary>
        /// The new-load items wrap the same three draft objects on every read, so values typed here
        /// last until ApplyToModel runs.
        /// </summary>
        [LangCategory("Add to Selected Frames", "إضافة إلى الإطارات المحددة", "Добавить к выбранным стержням"), LangDisplayName("New Distributed", "موزعة جديدة", "Новая распределенная")]
        public FrameLoadItem NewDistributed { get { return new FrameLoadItem(this, newDistributed); } }
        [LangCategory("Add to Selected Frames", "إضافة إلى الإطارات المحددة", "Добавить к выбранным стержням"), LangDisplayName("New Point", "نقطية جديدة", "Новая сосредоточенная")]
        public FrameLoadItem NewPoint { get { return new FrameLoadItem(this, newPoint); } }
        [LangCategory("Add to Selected Frames", "إضافة إلى الإطارات المحددة", "Добавить к выбранным стержням"), LangDisplayName("New Temperature", "حرارة جديدة", "Новая температурная")]
        public FrameTempLoadItem NewTemperature { get { return new FrameTempLoadItem(newTemperature); } }
    }

    /// <summary>
    /// One shape serves both load kinds. Distributed is fixed at construction and decides which
    /// fields the item exposes and which unit quantity it uses.
    /// </summary>
    internal sealed class FrameLoadDraft
    {
        public readonly bool Distributed;
        /// <summary>
        /// Type 1 is force and 2 is moment, as the item's Type property maps them. PatternIndex is
        /// 0-based, because the item adds 1 to get the pattern number. PatternIndex and Direction
        /// start at 0.
        /// </summary>
        public int PatternIndex, Direction, Type = 1;
        /// <summary>
        /// Loads are held in newtons and distances as fractions of the frame length. Value3,
        /// Value4, Distance3 and Distance4 only repeat what the other fields decide.
        /// </summary>
        public double Uniform, Value1, Value2, Value3, Value4, Distance1, Distance2, Distance3, Distance4;
        public FrameLoadDraft(bool distributed) { Distributed = distributed; }
    }

    internal sealed class FrameTempLoadDraft
    {
        public int PatternIndex, IncludeJointTemperatures;
        public double UniformTemperatureChange;
    }

    /// <summary>
    /// Acts as its own type descriptor, so the grid lists one expandable row per draft instead of
    /// this class's properties. The collapsed row shows the draft count.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FrameLoadCollection : ICustomTypeDescriptor
    {
        private readonly FrameLoadsPropertyModel owner;
        private readonly List<FrameLoadDraft> items;
        private readonly bool distributed;
        internal FrameLoadCollection(FrameLoadsPropertyModel owner, List<FrameLoadDraft> items, bool distributed) { this.owner = owner; this.items = items; this.distributed = distributed; }
        /// <summary>
        /// Rows are named with the 1-based position and bound to the draft object itself, so row Dn
        /// edits list element n-1 until the list changes.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() { List<PropertyDescriptor> d = new List<PropertyDescriptor>(); for (int i = 0; i < items.Count; i++) d.Add(new FrameLoadDescriptor(owner, items[i], i + 1, distributed)); return new PropertyDescriptorCollection(d.ToArray()); }
        /// <summary>
        /// The attribute filter is ignored, so every draft row always appears.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return GetProperties(); }
        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return null; }
        public string GetComponentName() { return null; }
        /// <summary>
        /// Passing true skips this custom descriptor during lookup, which avoids recursion and
        /// returns the ExpandableObjectConverter from the class attribute.
        /// </summary>
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        public override string ToString() { return items.Count.ToString(); }
    }

    /// <summary>
    /// A row that can be expanded but not replaced. The grid edits the sub-properties of the
    /// returned item, so SetValue has nothing to do.
    /// </summary>
    internal sealed class FrameLoadDescriptor : PropertyDescriptor
    {
        private readonly FrameLoadsPropertyModel owner; private readonly FrameLoadDraft draft; private readonly bool distributed;
        public FrameLoadDescriptor(FrameLoadsPropertyModel owner, FrameLoadDraft draft, int displayIndex, bool distributed) : base((distributed ? "D" : "P") + displayIndex.ToString(), null) { this.owner = owner; this.draft = draft; this.distributed = distributed; }
        public override Type ComponentType { get { return typeof(FrameLoadCollection); } }
        public override Type PropertyType { get { return typeof(FrameLoadItem); } }
        public override bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Each read returns a new wrapper, so handlers attached to PropertyChanged on one instance
        /// do not carry over to the next.
        /// </summary>
        public override object GetValue(object component) { return new FrameLoadItem(owner, draft); }
        public override void SetValue(object component, object value) { }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        /// <summary>
        /// Returning false keeps the row from being treated as a changed value.
        /// </summary>
        public override bool ShouldSerializeValue(object component) { return false; }
    }

    /// <summary>
    /// Shows one load draft in display units and writes every edit straight back into that draft.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FrameLoadItem : INotifyPropertyChanged
    {
        private readonly FrameLoadsPropertyModel owner; private readonly FrameLoadDraft d;
        internal FrameLoadItem(FrameLoadsPropertyModel owner, FrameLoadDraft draft) { this.owner = owner; d = draft; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name tells listeners that all properties may have changed, because
        /// editing Type or a distance changes how other fields display.
        /// </summary>
        private void Changed() { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null)); }
        private double Length { get { return owner.FrameLength; } }
        /// <summary>
        /// The unit quantity depends on the load kind and on Type, so switching Force to Moment
        /// keeps the stored number and changes only how it converts for display.
        /// </summary>
        private DisplayQty LoadQty() { return DisplayUnits.FrameLoadQuantity(d.Distributed, d.Type == 2); }

        /// <summary>
        /// The stored 0-based index plus 1 gives the pattern number. The -1 of an unchosen new
        /// temperature draft, or any index past Loads.Number, shows as blank.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Pattern", "النمط", "Шаблон"), TypeConverter(typeof(LoadPatternConverter))]
        public string Pattern { get { int i = d.PatternIndex + 1; return i <= 0 || i > Loads.Number ? string.Empty : LoadsStoreAccess.EnsureLoadPattern(i).Name; }
            set { d.PatternIndex = PatternIndex(value); Changed(); } }
        /// <summary>
        /// Any string other than "Moment" stores 1, the force type.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Type", "النوع", "Тип"), TypeConverter(typeof(LoadTypeConverter))]
        public string Type { get { return d.Type == 2 ? "Moment" : "Force"; } set { d.Type = value == "Moment" ? 2 : 1; Changed(); } }
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Direction", "الاتجاه", "Направление"), TypeConverter(typeof(LoadDirectionConverter))]
        public string Direction { get { return DirectionName(d.Direction); } set { d.Direction = DirectionIndex(value); Changed(); } }
        /// <summary>
        /// For point loads the value reads as 0 and a set is ignored.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Uniform", "منتظم", "Равномерная")]
        public double Uniform { get { return d.Distributed ? DisplayUnits.FromNewton(LoadQty(), d.Uniform) : 0; } set { if (!d.Distributed) return; d.Uniform = DisplayUnits.ToNewton(LoadQty(), value); Changed(); } }
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Value1", "القيمة 1", "Значение 1")]
        public double Value1 { get { return DisplayUnits.FromNewton(LoadQty(), d.Value1); } set { d.Value1 = DisplayUnits.ToNewton(LoadQty(), value); Changed(); } }
        /// <summary>
        /// Setting Value2 also clears Value3 and Value4, keeping them at the 0 that ApplyToModel
        /// writes.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Value2", "القيمة 2", "Значение 2")]
        public double Value2 { get { return d.Distributed ? DisplayUnits.FromNewton(LoadQty(), d.Value2) : 0; } set { if (!d.Distributed) return; d.Value2 = DisplayUnits.ToNewton(LoadQty(), value); d.Value3 = 0; d.Value4 = 0; Changed(); } }
        /// <summary>
        /// Reading multiplies the stored fraction by the frame length, rounds to
        /// Myglobals.RoundingL decimals in model units, then converts for display. Writing does the
        /// reverse: typing 2 on a frame 5 long stores 0.4. A zero-length frame stores 0.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Distance1", "المسافة 1", "Расстояние 1")]
        public double Distance1 { get { return DisplayUnits.LengthScreen(Math.Round(d.Distance1 * Length, Myglobals.RoundingL)); } set { double v = DisplayUnits.LengthModel(value); d.Distance1 = Length == 0 ? 0 : v / Length; Changed(); } }
        /// <summary>
        /// The new fraction is copied into Distance3 and Distance4 as well, matching what
        /// ApplyToModel sends.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Distance2", "المسافة 2", "Расстояние 2")]
        public double Distance2 { get { return d.Distributed ? DisplayUnits.LengthScreen(Math.Round(d.Distance2 * Length, Myglobals.RoundingL)) : 0; } set { if (!d.Distributed) return; double v = DisplayUnits.LengthModel(value); d.Distance2 = Length == 0 ? 0 : v / Length; d.Distance3 = d.Distance2; d.Distance4 = d.Distance2; Changed(); } }
        /// <summary>
        /// Searches patterns 1 to Loads.Number by name and returns the 0-based index of the first
        /// match. A name that matches nothing gives 0, the first pattern.
        /// </summary>
        private static int PatternIndex(string value) { for (int i = 1; i <= Loads.Number; i++) if (LoadsStoreAccess.EnsureLoadPattern(i).Name == value) return i - 1; return 0; }
        internal static string DirectionName(int x) { return FrameLoadDirections.Name(x); }
        private static int DirectionIndex(string value) { return FrameLoadDirections.Index(value); }
        /// <summary>
        /// The collapsed row text, with Value1 in display units.
        /// </summary>
        public override string ToString() { return Pattern + ": " + Value1.ToString(); }
    }

    /// <summary>
    /// The temperature version of the distributed and point collection. Rows are named T1, T2 and
    /// so on and are bound to the draft objects.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FrameTempLoadCollection : ICustomTypeDescriptor
    {
        private readonly List<FrameTempLoadDraft> items;
        internal FrameTempLoadCollection(List<FrameTempLoadDraft> items) { this.items = items; }
        public PropertyDescriptorCollection GetProperties() { List<PropertyDescriptor> d = new List<PropertyDescriptor>(); for (int i = 0; i < items.Count; i++) d.Add(new FrameTempLoadDescriptor(items[i], i + 1)); return new PropertyDescriptorCollection(d.ToArray()); }
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return GetProperties(); }
        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return null; }
        public string GetComponentName() { return null; }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        public override string ToString() { return items.Count.ToString(); }
    }

    internal sealed class FrameTempLoadDescriptor : PropertyDescriptor
    {
        private readonly FrameTempLoadDraft draft;
        public FrameTempLoadDescriptor(FrameTempLoadDraft draft, int displayIndex) : base("T" + displayIndex.ToString(), null) { this.draft = draft; }
        public override Type ComponentType { get { return typeof(FrameTempLoadCollection); } }
        public override Type PropertyType { get { return typeof(FrameTempLoadItem); } }
        public override bool IsReadOnly { get { return false; } }
        /// <summary>
        /// A fresh item each time, bound to the same draft, so edits persist while any listeners do
        /// not.
        /// </summary>
        public override object GetValue(object component) { return new FrameTempLoadItem(draft); }
        public override void SetValue(object component, object value) { }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
    }

    /// <summary>
    /// Temperature change is stored exactly as typed, with no unit conversion.
    /// </summary>
    [TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class FrameTempLoadItem : INotifyPropertyChanged
    {
        private readonly FrameTempLoadDraft d;
        internal FrameTempLoadItem(FrameTempLoadDraft draft) { d = draft; }
        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed() { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null)); }
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Pattern", "النمط", "Шаблон"), TypeConverter(typeof(LoadPatternConverter))]
        public string Pattern { get { int i = d.PatternIndex + 1; return i <= 0 || i > Loads.Number ? string.Empty : LoadsStoreAccess.EnsureLoadPattern(i).Name; }
            // Uses the same lookup as the load item: the first matching pattern is stored 0-based,
            // and a name with no match falls back to 0.
            set { for (int i = 1; i <= Loads.Number; i++) if (LoadsStoreAccess.EnsureLoadPattern(i).Name == value) { d.PatternIndex = i - 1; Changed(); return; } d.PatternIndex = 0; Changed(); } }
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Temperature Change", "تغير الحرارة", "Изменение температуры")]
        public double TemperatureChange { get { return d.UniformTemperatureChange; } set { d.UniformTemperatureChange = value; Changed(); } }
        /// <summary>
        /// "Yes" or the Arabic label stores 1; any other text stores 0.
        /// </summary>
        [LangCategory("Required", "مطلوب", "Обязательно"), LangDisplayName("Include Joint Temp", "تضمين حرارة المفاصل", "Учитывать темп. узлов"), TypeConverter(typeof(YesNoConverter))]
        public string IncludeJointTemp { get { return d.IncludeJointTemperatures != 0 ? "Yes" : "No"; } set { d.IncludeJointTemperatures = value == "Yes" || value == "نعم" ? 1 : 0; Changed(); } }
        public override string ToString() { return Pattern + ": " + TemperatureChange.ToString() + " C"; }
    }
}
