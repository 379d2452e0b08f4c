/*
 * Takes a DXF block's name from group code 2 and passes every other group code to the base group
 * reader.
 */
namespace MIBEZO
{
    public class DXFBlock : DXFGroup
    {
        public string Name;

        public override void ReadProperty()
        {
            switch (Converter.FCode)
            {
                case 2:
                    Name = Converter.FValue;
                    break;
                default:
                    base.ReadProperty();
                    break;
            }
        }
    }
}
