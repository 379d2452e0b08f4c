namespace MIBEZO
{
    /// <summary>
    /// Arc entity: centre Point1 (codes 10/20), radius (40), start and end angle in degrees (50/51).
    /// The ellipse derives from it and reuses the angle handling and the semi-axes A/B.
    /// </summary>
    public class DXFArc : DXFVisibleEntity
    {
        public float startAngle;
        public float endAngle = 360f;
        public float radius;
        /// <summary>Semi-axes; for an arc both equal the radius.</summary>
        public float A;
        public float B;
        /// <summary>Sine and cosine of the axis direction; an arc is not rotated.</summary>
        public float ASin;
        public float ACos = 1f;

        public override void ReadProperty()
        {
            switch (Converter.FCode)
            {
                case 40:
                    radius = Converter.FloatValue();
                    break;
                case 50:
                    startAngle = Converter.FloatValue();
                    break;
                case 51:
                    endAngle = Converter.FloatValue();
                    break;
                default:
                    base.ReadProperty();
                    break;
            }
        }

        /// <summary>
        /// Arcs run counter-clockwise from start to end. When the end angle is below the start the
        /// arc crosses 0, so the start is taken one turn back, e.g. 300 becomes -60 and an arc from
        /// 300 to 30 sweeps 90 degrees.
        /// </summary>
        public float Conversion_Angle(float Angle)
        {
            return Angle - 360f;
        }

        /// <summary>
        /// Sets the semi-axes from the radius and the axis direction to the X axis.
        /// </summary>
        public virtual void Params()
        {
            A = radius;
            B = radius;
            ASin = 0f;
            ACos = 1f;
        }

        public override void Loaded()
        {
            Params();
        }
    }
}
