/*
 * P-Delta settings: an option value, a tolerance, a row count and a list of pattern rows. A name
 * facade and a scale facade are built over that list in the constructor.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralPDeltaSettings
    {
        public int Do { get; set; }
        public double Tolerance { get; set; }
        public int NumberRow { get; set; }
        public List<StructuralLoadFactorRow> PatternRows { get; } = new List<StructuralLoadFactorRow>();
        public LoadFactorRowNameFacade LoadName { get; }
        public LoadFactorRowScaleFacade ScaleFactor { get; }

        /// <summary>
        /// Both facades share the PatternRows instance, which cannot be reassigned.
        /// </summary>
        public StructuralPDeltaSettings()
        {
            LoadName = new LoadFactorRowNameFacade(PatternRows);
            ScaleFactor = new LoadFactorRowScaleFacade(PatternRows);
        }
    }
}
