/*
 * Names a DXF section from group code 2 and registers it with the converter as the BLOCKS or
 * ENTITIES section; other names are ignored.
 */
namespace MIBEZO
{
    public class DXFSection : DXFTable
    {
        public override void ReadProperty()
        {
            // Only the first code 2 sets the name; later ones leave it unchanged.
            if (Name == null && Converter.FCode == 2)
            {
                Name = Converter.FValue;
            }
            switch (Name)
            {
                case "BLOCKS":
                    Converter.FBlocks = this;
                    break;
                case "ENTITIES":
                    Converter.FEntities = this;
                    break;
            }
        }
    }
}
