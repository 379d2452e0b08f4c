/*
 * Supplies the drop-down list for pattern fields, holding the non-empty names of load patterns 1
 * to Loads.Number.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class LoadPatternConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Exclusive values mean the grid offers only this list and no free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> v = new List<string>();
            for (int i = 1; i <= Loads.Number; i++) if (!string.IsNullOrEmpty(LoadsStoreAccess.EnsureLoadPattern(i).Name)) v.Add(LoadsStoreAccess.EnsureLoadPattern(i).Name);
            return new TypeConverter.StandardValuesCollection(v);
        }
    }
}
