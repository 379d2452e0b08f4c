/*
 * Reducible load factors: three integer options and a list of rows, where each row pairs a StoryIn
 * number with a factor. The constructor builds a double facade and an int facade over the same
 * Rows list. Rows has only a getter, so that list instance is fixed.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralReducibleFactorRow
    {
        public int StoryIn { get; set; }
        public double Factor { get; set; }
    }

    public class StructuralReducibleLoadFactors
    {
        public int Reducible { get; set; }
        public int AxialOnly { get; set; }
        public int FactoredNumbers { get; set; }
        public List<StructuralReducibleFactorRow> Rows { get; } = new List<StructuralReducibleFactorRow>();
        public ReducibleFactorDoubleFacade Factor { get; }
        public ReducibleFactorIntFacade StoryIn { get; }

        /// <summary>
        /// Factor and StoryIn are facades built on the same Rows list, one for each row field.
        /// </summary>
        public StructuralReducibleLoadFactors()
        {
            Factor = new ReducibleFactorDoubleFacade(Rows);
            StoryIn = new ReducibleFactorIntFacade(Rows);
        }
    }
}
