/*
 * Holds one tower's input settings: integer section choices for chord, bracing, horizontal and
 * additional members, two text fields, and lists of main levels, additional levels and triangle
 * heights.
 */
using System.Collections.Generic;

namespace MIBEZO
{
    public class TowerData
    {
        // --- GLOBAL PROPERTIES (SECTIONS & TYPES) ---
        public int SectionMainChord { get; set; }
        public int SectionBracing { get; set; }
        public int SectionHorizontal { get; set; }
        public int SectionAdditional { get; set; }

        /// <summary>
        /// Both text fields start empty rather than null.
        /// </summary>
        public string SubDivisions { get; set; } = "";
        public string BracingTypes { get; set; } = "";

        // --- MAIN LEVELS ---
        public List<MainLevelData> MainLevels { get; set; } = new List<MainLevelData>();

        // --- ADDITIONAL (SUB) LEVELS ---
        public List<AdditionalLevelData> AdditionalLevels { get; set; } = new List<AdditionalLevelData>();

        /// <summary>
        /// Each entry links to an additional level by LevelIndex and keeps its heights as one
        /// string.
        /// </summary>
        public List<TriangleHeightData> TriangleHeights { get; set; } = new List<TriangleHeightData>();
    }
}
