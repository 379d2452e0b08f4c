/*
 * Converts doubles to text with three decimals and leaves all other conversions to
 * DoubleConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MIBEZO
{
    public sealed class RoofMetresConverter : DoubleConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double)
            {
                double metres = (double)value;
                // Uses the caller's culture, or the current culture when none is given. Example:
                // 2.5 becomes 2.500.
                return metres.ToString("0.000", culture ?? CultureInfo.CurrentCulture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
