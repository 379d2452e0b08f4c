using System.ComponentModel;

namespace MIBEZO
{
    /// <summary>
    /// Drop-down of the steel materials (MType 0) for the section property grids. Like
    /// ConcreteMaterialConverter, the list is exclusive and rebuilt each time it opens.
    /// </summary>
    public class SteelMaterialConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ConcreteMaterialConverter.MaterialNames(0));
        }
    }
}
