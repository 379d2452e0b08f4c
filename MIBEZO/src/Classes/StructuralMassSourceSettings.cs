/*
 * Mass source settings: integer option values, a name, and a list of pattern rows. The constructor
 * passes the PatternRows list to a name facade and a scale facade. PatternRows has only a getter,
 * so the list handed to both facades stays the one the property exposes.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralMassSourceSettings
    {
        public int Number { get; set; }
        public int Default { get; set; }
        public int ElementSelfMass { get; set; }
        public int AdditionalMass { get; set; }
        public int SpecifiedLoadPatterns { get; set; }
        public int IncludeLateral { get; set; }
        public int IncludeVertical { get; set; }
        public int LumpLateral { get; set; }
        public int PatternsNumber { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<StructuralLoadFactorRow> PatternRows { get; } = new List<StructuralLoadFactorRow>();
        public LoadFactorRowNameFacade LoadName { get; }
        public LoadFactorRowScaleFacade ScaleFactor { get; }

        /// <summary>
        /// Both facades receive the same list instance.
        /// </summary>
        public StructuralMassSourceSettings()
        {
            LoadName = new LoadFactorRowNameFacade(PatternRows);
            ScaleFactor = new LoadFactorRowScaleFacade(PatternRows);
        }
    }
}
