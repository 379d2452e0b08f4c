/*
 * Makes a FrameHingesDisplay expand in a property grid into one read-only string row per line,
 * each row filled by LineAt. GetProperties builds fresh descriptors by index on every call. Labels
 * follow Myglobals.TheLanguage at the time the grid reads them.
 */
using System;
using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>Localized multi-line display for hinge assignments.</summary>
    public sealed class FrameHingesDisplayConverter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) { return true; }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            var lines = value as FrameHingesDisplay;
            // A null or empty value returns no descriptors, so the row has nothing to expand.
            if (lines == null || lines.Count == 0)
                return PropertyDescriptorCollection.Empty;

            var list = new System.ComponentModel.PropertyDescriptor[lines.Count];
            for (int i = 0; i < lines.Count; i++)
                list[i] = new HingeLinePropertyDescriptor(i);
            return new PropertyDescriptorCollection(list);
        }

        private sealed class HingeLinePropertyDescriptor : System.ComponentModel.PropertyDescriptor
        {
            private readonly int _index;

            public HingeLinePropertyDescriptor(int index)
                : base("Hinge" + (index + 1).ToString(), null)
            {
                _index = index;
            }

            public override string DisplayName
            {
                get
                {
                    // Values 1 and 2 select Arabic and Russian; any other value falls back to
                    // English.
                    if (Myglobals.TheLanguage == 1)
                        return "مفصل";
                    if (Myglobals.TheLanguage == 2)
                        return "Шарнир";
                    return "Hinge";
                }
            }

            public override string Category
            {
                get
                {
                    if (Myglobals.TheLanguage == 1)
                        return "المفاصل";
                    if (Myglobals.TheLanguage == 2)
                        return "Шарниры";
                    return "Hinges";
                }
            }

            public override Type ComponentType { get { return typeof(FrameHingesDisplay); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return typeof(string); } }

            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component)
            {
                // A component of any other type yields an empty string rather than an error.
                var topic = component as FrameHingesDisplay;
                return topic != null ? topic.LineAt(_index) : string.Empty;
            }
            /// <summary>
            /// Reset and set do nothing, which matches IsReadOnly and CanResetValue.
            /// </summary>
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }
}
