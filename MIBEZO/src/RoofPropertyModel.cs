/*
 * Backs a property grid that shows a roof section, a reference story and two metre offsets.
 * LoadLists fills id-and-name choices from the section store and the level names. The Select
 * methods choose ids, and the string properties show the chosen ids as names and map names back to
 * ids on set. The two converters offer the loaded names as a closed dropdown read from the model
 * instance being edited, and the ICustomTypeDescriptor code fixes the row order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Properties: Property (section type), Reference Story, metre offsets.
    /// </summary>
    public sealed class RoofPropertyModel : ICustomTypeDescriptor
    {
        /// <summary>
        /// Rebuilds both choice lists: sections 1 to RoofS.Number skipping missing slots, and
        /// levels 1 to DROWcls.AllLevels, stopping where levelName has no entry. Empty names become
        /// "Roof i" or "Level i". A name already in the list gets its index appended, so sections
        /// named Slab at 2 and 5 give Slab and Slab (5), because the setters find ids by name.
        /// </summary>
        internal void LoadLists()
        {
            _sections.Clear();
            for (int i = 1; i <= RoofS.Number; i++)
            {
                MIBEZO.Classes.StructuralRoofSection s;
                if (!MIBEZO.Core.Model.RoofSectionStoreAccess.TryGet(i, out s) || s == null) continue;
                string name = s.Name;
                if (string.IsNullOrEmpty(name)) name = "Roof " + i;
                if (_sections.Exists(delegate(RoofPropertyChoice c) { return c.Name == name; }))
                    name = name + " (" + i + ")";
                _sections.Add(new RoofPropertyChoice(i, name));
            }

            _stories.Clear();
            for (int i = 1; i <= DROWcls.AllLevels; i++)
            {
                if (DROWcls.levelName == null || i >= DROWcls.levelName.Length) break;
                string name = DROWcls.levelName[i];
                if (string.IsNullOrEmpty(name)) name = "Level " + i;
                if (_stories.Exists(delegate(RoofPropertyChoice c) { return c.Name == name; }))
                    name = name + " (" + i + ")";
                _stories.Add(new RoofPropertyChoice(i, name));
            }
        }

        /// <summary>
        /// Names in list order, which RoofSectionConverter offers as the dropdown values.
        /// </summary>
        internal string[] SectionNames
        {
            get
            {
                string[] names = new string[_sections.Count];
                for (int i = 0; i < _sections.Count; i++) names[i] = _sections[i].Name;
                return names;
            }
        }

        /// <summary>
        /// Names in list order, which RoofStoryConverter offers as the dropdown values.
        /// </summary>
        internal string[] StoryNames
        {
            get
            {
                string[] names = new string[_stories.Count];
                for (int i = 0; i < _stories.Count; i++) names[i] = _stories[i].Name;
                return names;
            }
        }

        internal int SectionId { get { return _sectionId; } }
        internal int StoryId { get { return _storyId; } }

        /// <summary>
        /// Keeps an id only if it is among the loaded choices; otherwise it falls back to the first
        /// choice. With no choices the id is left unchanged. SelectStory works the same way.
        /// </summary>
        internal void SelectSection(int id)
        {
            for (int i = 0; i < _sections.Count; i++)
            {
                if (_sections[i].Id != id) continue;
                _sectionId = id;
                return;
            }
            if (_sections.Count > 0) _sectionId = _sections[0].Id;
        }

        internal void SelectStory(int id)
        {
            for (int i = 0; i < _stories.Count; i++)
            {
                if (_stories[i].Id != id) continue;
                _storyId = id;
                return;
            }
            if (_stories.Count > 0) _storyId = _stories[0].Id;
        }

        /// <summary>
        /// Shown as a name. The setter looks the name up in the choices and ignores one it does not
        /// find, leaving the id as it was; ReferenceStory behaves the same way.
        /// </summary>
        [LangDisplayName("Property", "النوع / المقطع", "Сечение")]
        [TypeConverter(typeof(RoofSectionConverter))]
        public string Section
        {
            get { return NameOf(_sections, _sectionId); }
            set
            {
                for (int i = 0; i < _sections.Count; i++)
                {
                    if (_sections[i].Name != value) continue;
                    _sectionId = _sections[i].Id;
                    return;
                }
            }
        }

        [LangDisplayName("Reference Story", "الطابق المرجعي", "Эталонный этаж")]
        [TypeConverter(typeof(RoofStoryConverter))]
        public string ReferenceStory
        {
            get { return NameOf(_stories, _storyId); }
            set
            {
                for (int i = 0; i < _stories.Count; i++)
                {
                    if (_stories[i].Name != value) continue;
                    _storyId = _stories[i].Id;
                    return;
                }
            }
        }

        /// <summary>
        /// Set values pass through Clamp, which keeps the offset within -1000..1000 m.
        /// </summary>
        [LangDisplayName("Level Offset (m)", "الإزاحة عن الطابق (م)", "Смещение от этажа (м)")]
        [TypeConverter(typeof(RoofMetresConverter))]
        public double LevelOffset
        {
            get { return _levelOffset; }
            set { _levelOffset = Clamp(value, -1000, 1000); }
        }

        /// <summary>
        /// Clamp keeps this value within -100..100 m.
        /// </summary>
        [LangDisplayName("OFFSET (m)", "OFFSET (م)", "OFFSET (м)")]
        [TypeConverter(typeof(RoofMetresConverter))]
        public double FootprintOffset
        {
            get { return _footprintOffset; }
            set { _footprintOffset = Clamp(value, -100, 100); }
        }

        /// <summary>
        /// An id not in the list reads as the first choice's name, and an empty list reads as an
        /// empty string.
        /// </summary>
        private static string NameOf(List<RoofPropertyChoice> list, int id)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].Id == id) return list[i].Name;
            return list.Count > 0 ? list[0].Name : string.Empty;
        }

        /// <summary>
        /// NaN or infinity becomes 0, and values outside the range snap to the bound. Values inside
        /// the range are rounded to three decimals: 1.23456 gives 1.235, and 1500 with a limit of
        /// 1000 gives 1000.
        /// </summary>
        private static double Clamp(double value, double min, double max)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) return 0;
            if (value < min) return min;
            if (value > max) return max;
            return Math.Round(value, 3);
        }

        private readonly List<RoofPropertyChoice> _sections = new List<RoofPropertyChoice>();
        private readonly List<RoofPropertyChoice> _stories = new List<RoofPropertyChoice>();
        private int _sectionId;
        private int _storyId;
        private double _levelOffset;
        private double _footprintOffset;

        /// <summary>
        /// Property names in display order, used by GetProperties.
        /// </summary>
        private static readonly string[] RowOrder =
        {
            "Section", "ReferenceStory", "LevelOffset", "FootprintOffset"
        };

        #region ICustomTypeDescriptor

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        { return TypeDescriptor.GetAttributes(GetType()); }
        string ICustomTypeDescriptor.GetClassName()
        { return TypeDescriptor.GetClassName(GetType()); }
        string ICustomTypeDescriptor.GetComponentName()
        { return TypeDescriptor.GetComponentName(GetType()); }
        TypeConverter ICustomTypeDescriptor.GetConverter()
        { return TypeDescriptor.GetConverter(GetType()); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        { return TypeDescriptor.GetDefaultEvent(GetType()); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        { return null; }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        { return TypeDescriptor.GetEditor(GetType(), editorBaseType); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        { return TypeDescriptor.GetEvents(GetType()); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        { return TypeDescriptor.GetEvents(GetType(), attributes); }
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        { return ((ICustomTypeDescriptor)this).GetProperties(null); }
        /// <summary>
        /// Ignores the attribute filter and returns only the properties named in RowOrder, in that
        /// order, skipping any name it cannot find; the returned collection is read-only.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(GetType());
            List<PropertyDescriptor> ordered = new List<PropertyDescriptor>();
            for (int r = 0; r < RowOrder.Length; r++)
            {
                PropertyDescriptor p = props[RowOrder[r]];
                if (p != null) ordered.Add(p);
            }
            return new PropertyDescriptorCollection(ordered.ToArray(), true);
        }
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        { return this; }

        #endregion
    }

    /// <summary>
    /// Pairs a store index with its display name; a null name is stored as empty.
    /// </summary>
    public sealed class RoofPropertyChoice
    {
        public int Id { get; }
        public string Name { get; }
        public RoofPropertyChoice(int id, string name)
        {
            Id = id;
            Name = name ?? string.Empty;
        }
    }

    /// <summary>
    /// Supplies the loaded section names as the only allowed values, read from the
    /// RoofPropertyModel being edited; without such a model the list is empty.
    /// </summary>
    public sealed class RoofSectionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            RoofPropertyModel m = context == null ? null : context.Instance as RoofPropertyModel;
            if (m == null) return new StandardValuesCollection(new string[0]);
            return new StandardValuesCollection(m.SectionNames);
        }
    }

    /// <summary>
    /// Works like RoofSectionConverter but supplies the story names.
    /// </summary>
    public sealed class RoofStoryConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            RoofPropertyModel m = context == null ? null : context.Instance as RoofPropertyModel;
            if (m == null) return new StandardValuesCollection(new string[0]);
            return new StandardValuesCollection(m.StoryNames);
        }
    }
}
