namespace MIBEZO.Classes
{
    /// <summary>
    /// Configuration options for IFC import operation
    /// </summary>
    public class ImportOptions
    {
        /// <summary>
        /// Import beam elements
        /// </summary>
        public bool ImportBeams { get; set; } = true;

        /// <summary>
        /// Import member elements
        /// </summary>
        public bool ImportMembers { get; set; } = true;

        /// <summary>
        /// Import column elements
        /// </summary>
        public bool ImportColumns { get; set; } = true;

        /// <summary>
        /// Import slab elements
        /// </summary>
        public bool ImportSlabs { get; set; } = true;

        /// <summary>
        /// Import wall elements
        /// </summary>
        public bool ImportWalls { get; set; } = true;

        /// <summary>
        /// Import material definitions
        /// </summary>
        public bool ImportMaterials { get; set; } = true;

        /// <summary>
        /// Import section properties
        /// </summary>
        public bool ImportSections { get; set; } = true;

        /// <summary>
        /// Point merge tolerance in meters
        /// </summary>
        public double Tolerance { get; set; } = 0.01; // 10 mm
    }
}
