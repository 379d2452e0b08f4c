/*
 * Three string converters give a property grid a fixed drop-down: the flags "Yes" and "No", the
 * names that FrameLoadDirections.AllNames returns, and the load types "Force" and "Moment". Each
 * one reports its list as both supported and exclusive, so the grid offers only those strings and
 * doesn't take typed text outside them.
 */
using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>Offers "Yes" and "No", the values the load property models read back.</summary>
    public sealed class YesNoConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        /// <summary>
        /// Exclusive is true, so a typed value such as "maybe" can't get past the list. With false
        /// the grid would accept free text next to the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { "Yes", "No" });
        }
    }

    /// <summary>Offers the frame/shell load direction names of FrameLoadDirections.</summary>
    public sealed class LoadDirectionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The names come from AllNames on every call, and nothing here caches them, so the
            // list matches whatever AllNames gives at that moment.
            return new StandardValuesCollection(FrameLoadDirections.AllNames());
        }
    }

    /// <summary>Offers the load types "Force" and "Moment".</summary>
    public sealed class LoadTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { "Force", "Moment" });
        }
    }
}
