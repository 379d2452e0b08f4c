namespace MIBEZO.Classes
{
    /// <summary>
    /// Counts of each product type in IFC file
    /// </summary>
    public class IFCProductCounts
    {
        public int Columns { get; set; }
        public int Beams { get; set; }
        public int Members { get; set; }
        public int Walls { get; set; }
        public int Slabs { get; set; }

        /// <summary>
        /// Sum of the five element counts; it is computed on each read, so it cannot drift from the
        /// individual properties.
        /// </summary>
        public int Total => Columns + Beams + Members + Walls + Slabs;
    }
}
