using System;
using System.Collections.Generic;
using System.ComponentModel;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    // ==============================================================================
    // Shell Loads editor model for the Properties panel.
    // ==============================================================================
    public class ShellLoadsPropertyModel
    {
        /// <summary>
        /// Index of the shell this panel edits. Every bridge read and write for the draft lists
        /// uses it, while the new-temperature pass loops over shell numbers separately.
        /// </summary>
        private readonly int s;
        /// <summary>
        /// Editable copies of the shell's distributed loads in model order: position i holds model
        /// load number i + 1. The collection, descriptor and item wrappers keep references to these
        /// drafts, so grid edits change them in place until ApplyToModel writes them back.
        /// </summary>
        private readonly List<ShellLoadDraft> loads = new List<ShellLoadDraft>();
        /// <summary>
        /// Editable copies of the shell's temperature loads, with the same position-to-number rule
        /// as the distributed list.
        /// </summary>
        private readonly List<ShellTempLoadDraft> temperature = new List<ShellTempLoadDraft>();
        /// <summary>
        /// A temperature load added to every selected shell on apply. With no pattern chosen
        /// (index -1, shown blank) or a zero change it adds nothing.
        /// </summary>
        private readonly ShellTempLoadDraft newTemperature = new ShellTempLoadDraft { PatternIndex = -1 };

        /// <summary>
        /// Loads the model values right away, so the first display shows the shell's current loads
        /// rather than empty lists.
        /// </summary>
        public ShellLoadsPropertyModel(int shellIndex)
        {
            s = shellIndex;
            ReloadFromModel();
        }

        /// <summary>
        /// Rebuilds both draft lists from the model and discards any edits not yet applied. The
        /// pending new temperature load is left as it is, so it survives a reload.
        /// </summary>
        public void ReloadFromModel()
        {
            loads.Clear();
            // Model load numbers start at 1, so the loop runs from 1 to the count inclusive. A
            // count of zero leaves the list empty.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellLoadNumber(s); i++)
            {
                ShellLoadDraft draft = new ShellLoadDraft();
                draft.PatternIndex = StructuralModelAnalysisBridge.GetShellLoadPattern(s, i);
                draft.Type = StructuralModelAnalysisBridge.GetShellLoadType(s, i);
                draft.Direction = StructuralModelAnalysisBridge.GetShellLoadDirection(s, i);
                draft.Uniform = StructuralModelAnalysisBridge.GetShellLoadUniform(s, i);
                draft.A = StructuralModelAnalysisBridge.GetShellLoadA(s, i);
                draft.B = StructuralModelAnalysisBridge.GetShellLoadB(s, i);
                draft.C = StructuralModelAnalysisBridge.GetShellLoadC(s, i);
                draft.D = StructuralModelAnalysisBridge.GetShellLoadD(s, i);
                draft.Restriction = StructuralModelAnalysisBridge.GetShellLoadRestriction(s, i);
                loads.Add(draft);
            }

            temperature.Clear();
            // Temperature loads have their own count and getters, separate from the distributed
            // loads.
            for (int z = 1; z <= StructuralModelAnalysisBridge.GetShellLoadTNumber(s); z++)
            {
                ShellTempLoadDraft draft = new ShellTempLoadDraft();
                draft.PatternIndex = StructuralModelAnalysisBridge.GetShellLoadTPattern(s, z);
                draft.UniformTemperatureChange = StructuralModelAnalysisBridge.GetShellLoadTUniform(s, z);
                draft.IncludeJointTemperatures = StructuralModelAnalysisBridge.GetShellLoadTIncludeJointTemperatures(s, z);
                temperature.Add(draft);
            }
        }

        /// <summary>
        /// Writes the drafts back to shell s, commits it, and then optionally adds the new
        /// temperature load to every selected shell. The draft lists are written even when the
        /// new-temperature step exits early.
        /// </summary>
        public void ApplyToModel()
        {
            // The count is set before the per-load writes, which address loads 1 through Count.
            StructuralModelAnalysisBridge.SetShellLoadNumber(s, loads.Count);
            for (int i = 0; i < loads.Count; i++)
            {
                // Converts the list position to a model load number. For example, the draft at
                // position 0 is written as load 1.
                int n = i + 1;
                ShellLoadDraft draft = loads[i];
                StructuralModelAnalysisBridge.SetShellLoadPattern(s, n, draft.PatternIndex);
                StructuralModelAnalysisBridge.SetShellLoadType(s, n, draft.Type);
                StructuralModelAnalysisBridge.SetShellLoadDirection(s, n, draft.Direction);
                StructuralModelAnalysisBridge.SetShellLoadUniform(s, n, draft.Uniform);
                StructuralModelAnalysisBridge.SetShellLoadA(s, n, draft.A);
                StructuralModelAnalysisBridge.SetShellLoadB(s, n, draft.B);
                StructuralModelAnalysisBridge.SetShellLoadC(s, n, draft.C);
                StructuralModelAnalysisBridge.SetShellLoadD(s, n, draft.D);
                StructuralModelAnalysisBridge.SetShellLoadRestriction(s, n, draft.Restriction);
            }

            StructuralModelAnalysisBridge.SetShellLoadTNumber(s, temperature.Count);
            for (int i = 0; i < temperature.Count; i++)
            {
                int n = i + 1;
                ShellTempLoadDraft draft = temperature[i];
                StructuralModelAnalysisBridge.SetShellTemperatureLoad(
                    s,
                    n,
                    draft.PatternIndex,
                    draft.UniformTemperatureChange,
                    draft.IncludeJointTemperatures);
            }

            // Shell s is committed before the selected-shell pass. If s is itself selected, that
            // pass reads its newly written temperature count. For example, two drafts give count
            // 2, so the new load is written as number 3.
            StructuralModelMutationService.CommitShell(s);

            // The new temperature load goes after the existing ones of every selected shell.
            ShellTempLoadDraft t = newTemperature;
            // A pattern index of -1 (shown blank) or a change of exactly 0 adds nothing. The edits
            // to shell s were already written and committed above.
            if (t.PatternIndex < 0 || t.UniformTemperatureChange == 0) return;
            // Shells are numbered from 1 to GetShellCount. Only shells whose selected flag is
            // exactly 1 take the new load.
            for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(k) != 1) continue;
                // The load number is the shell's current temperature count plus one, so a shell
                // with 2 temperature loads receives it as load 3.
                StructuralModelAnalysisBridge.SetShellTemperatureLoad(k, StructuralModelAnalysisBridge.GetShellLoadTNumber(k) + 1,
                    t.PatternIndex, t.UniformTemperatureChange, t.IncludeJointTemperatures);
                StructuralModelMutationService.CommitShell(k);
            }
        }

        [LangCategory("Loads", "الحمولات", "Нагрузки")]
        [LangDisplayName("Distributed", "موزعة", "Распределенные")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ShellLoadCollection Distributed
        {
            // Each read wraps the live list; the constructor stores the list reference. Edits made
            // through the grid therefore land in the drafts of this model.
            get { return new ShellLoadCollection(loads); }
        }

        [LangCategory("Loads", "الحمولات", "Нагрузки")]
        [LangDisplayName("Temperature", "حرارة", "Температура")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ShellTempLoadCollection Temperature
        {
            // Wraps the live temperature list the same way as Distributed.
            get { return new ShellTempLoadCollection(temperature); }
        }

        [LangCategory("Add to Selected Shells", "إضافة إلى القشريات المحددة", "Добавить к выбранным оболочкам")]
        [LangDisplayName("New Temperature", "حرارة جديدة", "Новая температурная")]
        public ShellTempLoadItem NewTemperature
        {
            // Each read returns a new item around the same single draft, so values entered earlier
            // persist between reads and apply calls.
            get { return new ShellTempLoadItem(newTemperature); }
        }
    }

    // ==============================================================================
    // Shell temperature-load draft.
    // ==============================================================================
    internal sealed class ShellTempLoadDraft
    {
        /// <summary>
        /// Zero-based index into the load patterns, which are numbered from 1. The value -1 means
        /// no pattern and is shown blank.
        /// </summary>
        public int PatternIndex;
        public double UniformTemperatureChange;
        /// <summary>
        /// Integer flag: any nonzero value reads as Yes in the item.
        /// </summary>
        public int IncludeJointTemperatures;
    }

    /// <summary>
    /// Shows each temperature draft as a pseudo-property, so the grid lists one expandable row per
    /// load.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ShellTempLoadCollection : ICustomTypeDescriptor
    {
        private readonly List<ShellTempLoadDraft> items;

        internal ShellTempLoadCollection(List<ShellTempLoadDraft> items)
        {
            this.items = items;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
            for (int i = 0; i < items.Count; i++)
            {
                // Display indexes start at 1, so three drafts appear as rows T1, T2 and T3. The
                // descriptors are rebuilt on each call, so the rows follow the list's current
                // size.
                descriptors.Add(new ShellTempLoadDescriptor(items[i], i + 1));
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, and the same rows are returned.
            return GetProperties();
        }

        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return null; }
        public string GetComponentName() { return null; }
        /// <summary>
        /// Passing true reads the converter from the type's attribute without going back through
        /// this custom descriptor.
        /// </summary>
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        /// <summary>
        /// Every row belongs to the collection; the descriptors do not use the component argument.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        public override string ToString()
        {
            // The collapsed row shows the number of loads, such as "2".
            return items.Count.ToString();
        }
    }

    internal sealed class ShellTempLoadDescriptor : PropertyDescriptor
    {
        private readonly ShellTempLoadDraft draft;

        public ShellTempLoadDescriptor(ShellTempLoadDraft draft, int displayIndex)
            : base("T" + displayIndex, null)
        {
            this.draft = draft;
        }

        public override Type ComponentType { get { return typeof(ShellTempLoadCollection); } }
        public override Type PropertyType { get { return typeof(ShellTempLoadItem); } }
        public override bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Each read returns a new item around the same draft. SetValue is empty because edits
        /// reach the draft through the item's setters, not by replacing the value.
        /// </summary>
        public override object GetValue(object component) { return new ShellTempLoadItem(draft); }
        public override void SetValue(object component, object value) { }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ShellTempLoadItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds a reference to the draft, so property sets write directly into the list entry or
        /// the new-load draft.
        /// </summary>
        private readonly ShellTempLoadDraft d;
        internal ShellTempLoadItem(ShellTempLoadDraft draft) { d = draft; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed()
        {
            // A null property name signals that all properties may have changed, which makes the
            // grid refresh the whole item.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Pattern", "النمط", "Шаблон")]
        [TypeConverter(typeof(LoadPatternConverter))]
        public string Pattern
        {
            get
            {
                // Converts the zero-based index to a pattern number. For example, index 2 shows
                // pattern 3's name. Index -1 gives 0, and any number above Loads.Number also shows
                // blank.
                int p = d.PatternIndex + 1;
                if (p <= 0 || p > Loads.Number) return string.Empty;
                return LoadsStoreAccess.EnsureLoadPattern(p).Name;
            }
            set
            {
                // Scans the pattern names from 1 upward. The first matching name wins, and its
                // number is stored as number minus 1.
                for (int p = 1; p <= Loads.Number; p++)
                {
                    if (LoadsStoreAccess.EnsureLoadPattern(p).Name == value) { d.PatternIndex = p - 1; Changed(); return; }
                }
                // A name that matches no pattern, including blank, stores index 0, which is the
                // first pattern, not -1.
                d.PatternIndex = 0;
                Changed();
            }
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Temperature Change", "تغير الحرارة", "Изменение температуры")]
        public double TemperatureChange
        {
            get { return d.UniformTemperatureChange; }
            set { d.UniformTemperatureChange = value; Changed(); }
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Include Joint Temp", "تضمين حرارة المفاصل", "Учитывать темп. узлов")]
        [TypeConverter(typeof(YesNoConverter))]
        public string IncludeJointTemp
        {
            // Any nonzero flag is shown as "Yes".
            get { return d.IncludeJointTemperatures != 0 ? "Yes" : "No"; }
            // Accepts the English "Yes" or the Arabic "نعم" as true. Any other text stores 0.
            set { d.IncludeJointTemperatures = (value == "Yes" || value == "نعم") ? 1 : 0; Changed(); }
        }

        public override string ToString()
        {
            // A pattern named DEAD with a change of 20 gives "DEAD: 20 C". A blank pattern gives
            // ": 20 C".
            return Pattern + ": " + TemperatureChange.ToString() + " C";
        }
    }

    // ==============================================================================
    // Shell Load (Distributed) editor draft.
    // ==============================================================================
    internal sealed class ShellLoadDraft
    {
        /// <summary>
        /// Zero-based pattern index with the same meaning as in the temperature draft.
        /// </summary>
        public int PatternIndex;
        /// <summary>
        /// A value of 1 makes ToString show the A–D values; any other value shows the uniform load.
        /// </summary>
        public int Type;
        /// <summary>
        /// Direction index, turned into a name by FrameLoadItem.DirectionName. The editor maps the
        /// names for indexes 0 through 8.
        /// </summary>
        public int Direction;
        /// <summary>
        /// Stored in baseline units; the item converts it for display.
        /// </summary>
        public double Uniform;
        /// <summary>
        /// A through D and Restriction are copied to and from the model but have no editable
        /// property here.
        /// </summary>
        public double A;
        public double B;
        public double C;
        public double D;
        public int Restriction;
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ShellLoadCollection : ICustomTypeDescriptor
    {
        private readonly List<ShellLoadDraft> items;

        internal ShellLoadCollection(List<ShellLoadDraft> items)
        {
            this.items = items;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
            for (int i = 0; i < items.Count; i++)
            {
                // Rows are named D1, D2 and so on, using the same scheme as the temperature
                // collection.
                descriptors.Add(new ShellLoadDescriptor(items[i], i + 1));
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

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

        public override string ToString()
        {
            return items.Count.ToString();
        }
    }

    internal sealed class ShellLoadDescriptor : PropertyDescriptor
    {
        private readonly ShellLoadDraft draft;

        public ShellLoadDescriptor(ShellLoadDraft draft, int displayIndex)
            : base("D" + displayIndex, null)
        {
            this.draft = draft;
        }

        public override Type ComponentType { get { return typeof(ShellLoadCollection); } }
        public override Type PropertyType { get { return typeof(ShellLoadItem); } }
        public override bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Returns a new item around the shared draft. Edits go through its setters, so SetValue is
        /// left empty.
        /// </summary>
        public override object GetValue(object component) { return new ShellLoadItem(draft); }
        public override void SetValue(object component, object value) { }
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ShellLoadItem : INotifyPropertyChanged
    {
        private readonly ShellLoadDraft d;
        internal ShellLoadItem(ShellLoadDraft draft) { d = draft; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Changed()
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Pattern", "النمط", "Шаблон")]
        [TypeConverter(typeof(LoadPatternConverter))]
        public string Pattern
        {
            get
            {
                // Zero-based index plus one gives the pattern number. Numbers outside 1 to
                // Loads.Number show blank.
                int p = d.PatternIndex + 1;
                if (p <= 0 || p > Loads.Number) return string.Empty;
                return LoadsStoreAccess.EnsureLoadPattern(p).Name;
            }
            // The helper returns index 0 when no name matches.
            set { d.PatternIndex = PatternIndex(value); Changed(); }
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Direction", "الاتجاه", "Направление")]
        [TypeConverter(typeof(LoadDirectionConverter))]
        public string Direction
        {
            // Direction names come from the frame-load item, so shell and frame loads use the same
            // labels.
            get { return FrameLoadItem.DirectionName(d.Direction); }
            // An unknown direction name stores index 0.
            set { d.Direction = DirectionIndex(value); Changed(); }
        }

        [LangCategory("Required", "مطلوب", "Обязательно")]
        [LangDisplayName("Uniform", "منتظم", "Равномерная")]
        public double Uniform
        {
            // Reads convert the baseline value into the current force-per-area display unit, and
            // writes convert back. The draft therefore stays in baseline units whatever unit is
            // shown.
            get { return DisplayUnits.FromBaseline(DisplayQty.ForcePerArea, d.Uniform); }
            set { d.Uniform = DisplayUnits.ToBaseline(DisplayQty.ForcePerArea, value); Changed(); }
        }

        private static int PatternIndex(string value)
        {
            for (int i = 1; i <= Loads.Number; i++)
            {
                // Returns the zero-based index of the first pattern with a matching name.
                if (LoadsStoreAccess.EnsureLoadPattern(i).Name == value) return i - 1;
            }
            return 0;
        }

        private static int DirectionIndex(string value)
        {
            // Tries the nine direction indexes 0 through 8 and returns the first whose name
            // matches.
            for (int i = 0; i <= 8; i++)
            {
                if (FrameLoadItem.DirectionName(i) == value) return i;
            }
            return 0;
        }

        public override string ToString()
        {
            // Type 1 shows the raw A–D values without unit conversion, such as "LIVE: NU A=1 B=2
            // C=3 D=4". Other types show the uniform load in display units.
            if (d.Type == 1)
                return Pattern + ": NU A=" + d.A + " B=" + d.B + " C=" + d.C + " D=" + d.D;
            return Pattern + ": " + Uniform;
        }
    }
}
