using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>What the graphic selection shown in the property grid consists of.</summary>
    public enum GraphicPropertyKind
    {
        None,
        Line,
        PolyLine,
        Circle,
        Arc,
        Ellipse,
        ArcEllipse,
        Text,
        Mixed
    }

    /// <summary>Offers the names of the defined drawing layers.</summary>
    public sealed class GraphicLayerNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// Exclusive: the Layer property ignores names that match no layer.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(GraphicPropertyColorPaint.LayerNames());
        }
    }

    /// <summary>Offers the colour names the graphic entities take, BYLAYER included.</summary>
    public sealed class GraphicColorNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
        /// <summary>
        /// Non-exclusive, so any known colour name can be typed.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => false;
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new TypeConverter.StandardValuesCollection(GraphicPropertyColorPaint.ColorNames());
        }
    }
}
