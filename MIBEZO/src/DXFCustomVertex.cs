/*
 * Fills a vertex position as DXF group codes 10, 20 and 30 arrive, setting X, Y and Z in turn, and
 * hands any other code to the base visible-entity reader.
 */
using System;

namespace MIBEZO
{
    public class DXFCustomVertex : DXFVisibleEntity
    {
        public SFPoint point;

        public override void ReadProperty()
        {
            switch (Converter.FCode)
            {
                case 10:
                    point.X = Converter.FloatValue();
                    break;
                case 20:
                    point.Y = Converter.FloatValue();
                    break;
                case 30:
                    point.Z = Converter.FloatValue();
                    break;
                default:
                    base.ReadProperty();
                    break;
            }
        }
    }
}
