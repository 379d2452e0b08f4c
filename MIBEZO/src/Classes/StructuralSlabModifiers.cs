namespace MIBEZO.Classes
{
    /// <summary>
    /// Slab membrane, bending, shear, mass and weight multipliers; 1.0 leaves each term unscaled.
    /// </summary>
    public class StructuralSlabModifiers
    {
        public double F11 { get; set; } = 1.0;
        public double F22 { get; set; } = 1.0;
        public double F12 { get; set; } = 1.0;
        public double M11 { get; set; } = 1.0;
        public double M22 { get; set; } = 1.0;
        public double M12 { get; set; } = 1.0;
        public double V13 { get; set; } = 1.0;
        public double V23 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }

    /// <summary>
    /// Footing membrane, bending, shear, mass and weight multipliers; 1.0 leaves each term unscaled.
    /// </summary>
    public class StructuralFootingModifiers
    {
        public double F11 { get; set; } = 1.0;
        public double F22 { get; set; } = 1.0;
        public double F12 { get; set; } = 1.0;
        public double M11 { get; set; } = 1.0;
        public double M22 { get; set; } = 1.0;
        public double M12 { get; set; } = 1.0;
        public double V13 { get; set; } = 1.0;
        public double V23 { get; set; } = 1.0;
        public double Mass { get; set; } = 1.0;
        public double Weight { get; set; } = 1.0;
    }
}
