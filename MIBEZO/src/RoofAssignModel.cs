/*
 * Presents a set of roofs to a PropertyGrid as four string rows and tracks which rows the user
 * changed. Loading picks the target roofs and fills the section and story choice lists. Where all
 * targets agree it shows their value; where they differ it shows the no-change text. It then
 * snapshots the result. HasEdits and the Try methods report only rows that differ from that
 * snapshot. The ICustomTypeDescriptor members limit and order the visible rows, and the converter
 * classes supply each row's drop-down values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace MIBEZO
{
    public sealed class RoofAssignModel : ICustomTypeDescriptor
    {
        /// <summary>
        /// Sentinel meaning "leave unchanged". It is the first entry in every drop-down and the
        /// value of mixed or cleared rows.
        /// </summary>
        public static string NoChangeText => UiLang.T("(no change)", "(بدون تغيير)", "(без изменения)");

        private readonly List<RoofPropertyChoice> _sections = new List<RoofPropertyChoice>();
        private readonly List<RoofPropertyChoice> _stories = new List<RoofPropertyChoice>();

        /// <summary>
        /// A value of 0 or below means no change. Positive values are store ids, not positions in
        /// the choice lists.
        /// </summary>
        private int _sectionId = -1;
        private int _storyId = -1;
        private string _level = NoChangeText;
        private string _foot = NoChangeText;
        /// <summary>
        /// Row values captured at the end of each load. Edits are detected by comparing against
        /// these.
        /// </summary>
        private int _snapSection = -1;
        private int _snapStory = -1;
        private string _snapLevel;
        private string _snapFoot;

        /// <summary>
        /// Scans store ids 1 to Roof.Number and keeps those whose Selected flag is 1. Missing
        /// entries are skipped.
        /// </summary>
        internal static System.Collections.Generic.List<int> SelectedIndexes()
        {
            var list = new System.Collections.Generic.List<int>();
            for (int i = 1; i <= Roof.Number; i++)
            {
                if (!Core.Model.RoofStoreAccess.TryGet(i, out var roof)) continue;
                if (roof != null && roof.Selected == 1) list.Add(i);
            }

            return list;
        }

        /// <summary>
        /// With nothing selected, falls back to the only existing roof. If nothing is selected and
        /// there are no roofs or two or more, the list is empty and every row shows no-change.
        /// </summary>
        internal static System.Collections.Generic.List<int> TargetIndexes()
        {
            var list = SelectedIndexes();
            if (list.Count > 0) return list;
            int count = 0;
            int only = 0;
            for (int i = 1; i <= Roof.Number; i++)
            {
                if (!Core.Model.RoofStoreAccess.TryGet(i, out var roof) || roof == null) continue;
                count++;
                only = i;
            }

            if (count == 1 && only > 0) list.Add(only);
            return list;
        }

        internal void LoadFromSelection()
        {
            LoadCore(TargetIndexes());
        }

        /// <summary>
        /// Same as LoadFromSelection but without the single-roof fallback.
        /// </summary>
        internal void LoadFromExplicitSelection()
        {
            LoadCore(SelectedIndexes());
        }

        private void LoadCore(System.Collections.Generic.List<int> indexes)
        {
            LoadLists();
            // Every row starts at no-change and is filled only when all loaded roofs agree.
            _sectionId = -1;
            _storyId = -1;
            _level = NoChangeText;
            _foot = NoChangeText;
            bool first = false;
            bool mixedSection = false;
            bool mixedStory = false;
            bool mixedLevel = false;
            bool mixedFoot = false;
            int section = 0;
            int story = 0;
            double level = 0.0;
            double foot = 0.0;
            for (int i = 0; i < indexes.Count; i++)
            {
                if (!Core.Model.RoofStoreAccess.TryGet(indexes[i], out var roof)) continue;
                if (roof == null) continue;
                // The first roof found sets the reference values. Later roofs only set the mixed
                // flags.
                if (!first)
                {
                    first = true;
                    section = roof.SectionIndex;
                    story = roof.ReferenceStory;
                    level = roof.LevelOffset;
                    foot = roof.FootprintOffset;
                    continue;
                }
                if (roof.SectionIndex != section) mixedSection = true;
                if (roof.ReferenceStory != story) mixedStory = true;
                // Offsets count as equal within 0.001 m, so levels 3.0 and 3.0004 show a shared
                // 3.000.
                if (Math.Abs(roof.LevelOffset - level) > 0.001) mixedLevel = true;
                if (Math.Abs(roof.FootprintOffset - foot) > 0.001) mixedFoot = true;
            }

            if (first)
            {
                if (!mixedSection) _sectionId = section;
                if (!mixedStory) _storyId = story;
                if (!mixedLevel) _level = FormatMetres(level);
                if (!mixedFoot) _foot = FormatMetres(foot);
            }

            // The snapshot is taken after filling, so the loaded values themselves never count as
            // edits.
            _snapSection = _sectionId;
            _snapStory = _storyId;
            _snapLevel = _level;
            _snapFoot = _foot;
        }

        private void LoadLists()
        {
            _sections.Clear();
            for (int i = 1; i <= RoofS.Number; i++)
            {
                if (!Core.Model.RoofSectionStoreAccess.TryGet(i, out var section) || section == null) continue;
                var name = section.Name;
                // Empty names become "Roof i". A repeated name gets " (i)" appended so each
                // caption maps back to one id: two sections named Slab at ids 2 and 5 show as Slab
                // and Slab (5).
                if (string.IsNullOrEmpty(name)) name = "Roof " + i;
                if (_sections.Exists(s => s.Name == name)) name = name + " (" + i + ")";
                _sections.Add(new RoofPropertyChoice(i, name));
            }

            _stories.Clear();
            for (int i = 1; i <= DROWcls.AllLevels; i++)
            {
                // Stops at the end of levelName, or at once when it is null, even if AllLevels is
                // larger.
                if (DROWcls.levelName == null || i >= DROWcls.levelName.Length) break;
                var name = DROWcls.levelName[i];
                if (string.IsNullOrEmpty(name)) name = "Level " + i;
                if (_stories.Exists(s => s.Name == name)) name = name + " (" + i + ")";
                _stories.Add(new RoofPropertyChoice(i, name));
            }
        }

        internal string[] SectionNames
        {
            get
            {
                // Index 0 is the no-change entry, so list entry i appears at i + 1.
                var r = new string[_sections.Count + 1];
                r[0] = NoChangeText;
                for (int i = 0; i < _sections.Count; i++) r[i + 1] = _sections[i].Name;
                return r;
            }
        }

        internal string[] StoryNames
        {
            get
            {
                var r = new string[_stories.Count + 1];
                r[0] = NoChangeText;
                for (int i = 0; i < _stories.Count; i++) r[i + 1] = _stories[i].Name;
                return r;
            }
        }

        public bool HasEdits
        {
            get
            {
                int id;
                double metres;
                // True when any of the four Try methods reports a changed row.
                return TrySection(out id) || TryStory(out id) || TryLevelOffset(out metres) || TryFootprintOffset(out metres);
            }
        }

        public bool TrySection(out int id)
        {
            id = _sectionId;
            // Choosing no-change sets -1, which never counts as an edit. A row can therefore be
            // left alone but not cleared.
            return _sectionId > 0 && _sectionId != _snapSection;
        }

        public bool TryStory(out int id)
        {
            id = _storyId;
            return _storyId > 0 && _storyId != _snapStory;
        }

        public bool TryLevelOffset(out double metres)
        {
            metres = 0.0;
            // Compares formatted strings. The setter normalises input, so typing 3 over a loaded
            // 3.000 gives 3.000 again and is not an edit.
            if (_level == _snapLevel || !TryMetres(_level, out metres)) return false;
            return true;
        }

        public bool TryFootprintOffset(out double metres)
        {
            metres = 0.0;
            if (_foot == _snapFoot || !TryMetres(_foot, out metres)) return false;
            return true;
        }

        [LangDisplayName("Property", "النوع / المقطع", "Сечение")]
        [TypeConverter(typeof(RoofAssignSectionConverter))]
        public string Section
        {
            // An id that is no longer in the list also displays as no-change, through NameOf's
            // fallback.
            get { return _sectionId <= 0 ? NoChangeText : NameOf(_sections, _sectionId); }
            // A caption that is not found in the list keeps the current id.
            set { _sectionId = ParseChoice(value, _sections, _sectionId); }
        }

        [LangDisplayName("Reference Story", "الطابق المرجعي", "Эталонный этаж")]
        [TypeConverter(typeof(RoofAssignStoryConverter))]
        public string ReferenceStory
        {
            get { return _storyId <= 0 ? NoChangeText : NameOf(_stories, _storyId); }
            set { _storyId = ParseChoice(value, _stories, _storyId); }
        }

        [LangDisplayName("Level Offset (m)", "الإزاحة عن الطابق (م)", "Смещение от этажа (м)")]
        [TypeConverter(typeof(RoofAssignMetresConverter))]
        public string LevelOffset
        {
            get { return _level; }
            // Clamped to ±1000 m. Text that does not parse turns the row back to no-change.
            // Example: 2500 becomes 1000.000.
            set { _level = NormalizeMetres(value, -1000.0, 1000.0); }
        }

        [LangDisplayName("OFFSET (m)", "OFFSET (م)", "OFFSET (м)")]
        [TypeConverter(typeof(RoofAssignMetresConverter))]
        public string FootprintOffset
        {
            get { return _foot; }
            // Clamped to ±100 m, with the same parsing rules as LevelOffset.
            set { _foot = NormalizeMetres(value, -100.0, 100.0); }
        }

        private static int ParseChoice(string caption, List<RoofPropertyChoice> list, int current)
        {
            if (IsNoChange(caption)) return -1;
            if (string.IsNullOrWhiteSpace(caption)) return current;
            var text = caption.Trim();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Name == text) return list[i].Id;
            }

            return current;
        }

        private static string NameOf(List<RoofPropertyChoice> list, int id)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Id == id) return list[i].Name;
            }

            return NoChangeText;
        }

        private static bool IsNoChange(string text)
        {
            return string.IsNullOrWhiteSpace(text) || text.Trim() == NoChangeText;
        }

        private static string FormatMetres(double value)
        {
            // Three decimals in the current culture, so 1.5 shows as 1.500 or 1,500 depending on
            // the decimal separator.
            return value.ToString("0.000", CultureInfo.CurrentCulture);
        }

        private static string NormalizeMetres(string text, double min, double max)
        {
            if (IsNoChange(text)) return NoChangeText;
            double metres;
            if (!TryMetres(text, out metres)) return NoChangeText;
            if (metres < min) metres = min;
            if (metres > max) metres = max;
            return FormatMetres(metres);
        }

        private static bool TryMetres(string text, out double value)
        {
            value = 0.0;
            if (IsNoChange(text)) return false;
            text = text.Trim();
            // Tries the current culture first and then the invariant culture. A point-decimal
            // entry can still parse when the current culture does not accept it.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(GetType());
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(GetType());
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(GetType());
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(GetType());
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(GetType());
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(GetType(), editorBaseType);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(GetType());
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(GetType(), attributes);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Delegates to the filtered overload so both calls return the same rows.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored. Only the RowOrder names are returned, in that
            // order, so public members such as HasEdits never appear as rows.
            var all = TypeDescriptor.GetProperties(GetType());
            var filtered = new List<PropertyDescriptor>();
            for (int i = 0; i < RowOrder.Length; i++)
            {
                var pd = all[RowOrder[i]];
                if (pd != null) filtered.Add(pd);
            }

            return new PropertyDescriptorCollection(filtered.ToArray(), true);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every row reads and writes this instance.
            return this;
        }

        private static readonly string[] RowOrder =
        {
            "Section",
            "ReferenceStory",
            "LevelOffset",
            "FootprintOffset"
        };
    }

    public sealed class RoofAssignSectionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Exclusive list: the grid accepts only captions from SectionNames.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var model = context == null ? null : context.Instance as RoofAssignModel;
            // Without a model instance in the context, only the no-change entry is offered.
            if (model == null) return new StandardValuesCollection(new string[] { RoofAssignModel.NoChangeText });
            return new StandardValuesCollection(model.SectionNames);
        }
    }

    public sealed class RoofAssignStoryConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Works like the section converter, using StoryNames.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var model = context == null ? null : context.Instance as RoofAssignModel;
            if (model == null) return new StandardValuesCollection(new string[] { RoofAssignModel.NoChangeText });
            return new StandardValuesCollection(model.StoryNames);
        }
    }

    public sealed class RoofAssignMetresConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Not exclusive, so any number can be typed. The drop-down offers no-change, plus the
        /// row's current value when it holds one.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return false; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            string current = null;
            if (context != null && context.PropertyDescriptor != null && context.Instance != null)
            {
                object v = context.PropertyDescriptor.GetValue(context.Instance);
                current = v as string;
            }

            if (string.IsNullOrWhiteSpace(current) || current == RoofAssignModel.NoChangeText)
                return new StandardValuesCollection(new string[] { RoofAssignModel.NoChangeText });
            return new StandardValuesCollection(new string[] { RoofAssignModel.NoChangeText, current });
        }
    }
}
