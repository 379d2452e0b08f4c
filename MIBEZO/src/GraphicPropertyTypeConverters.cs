/*
 * Supplies drop-down suggestion lists for string properties shown in a property grid: line
 * weights, line types and installed font names. All three converters allow free-typed values
 * besides the listed ones.
 */
using System;
using System.ComponentModel;
using System.Drawing;

namespace MIBEZO
{
    // نمایش Lineweight بر حسب میلی متر (برای جلوگیری از عدد خام داخلی اتوکد).
    public sealed class GraphicLineweightConverter : StringConverter
    {
        /// <summary>
        /// Returning true makes the grid offer the list from GetStandardValues as a drop-down.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// False lets the user type a value that is not in the list, such as "0.5 mm".
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var values = new System.Collections.Generic.List<string>();
            // Builds ten entries, "1 mm" through "10 mm", as text with the unit appended.
            for (int i = 1; i <= 10; i++) values.Add(i.ToString() + " mm");
            return new TypeConverter.StandardValuesCollection(values);
        }
    }

    public sealed class GraphicLinetypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var values = new System.Collections.Generic.List<string>();
            // Same range as the line weights but as bare numbers, "1" through "10", with no unit.
            for (int i = 1; i <= 10; i++) values.Add(i.ToString());
            return new TypeConverter.StandardValuesCollection(values);
        }
    }

    public sealed class GraphicFontNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var values = new System.Collections.Generic.List<string>();
            // Lists every font family installed on the machine, so the drop-down differs between
            // computers.
            foreach (FontFamily family in FontFamily.Families) values.Add(family.Name);
            // Sorts case-insensitively by the current culture, so names differing only in letter
            // case sit next to each other.
            values.Sort(StringComparer.CurrentCultureIgnoreCase);
            return new TypeConverter.StandardValuesCollection(values);
        }
    }
}
