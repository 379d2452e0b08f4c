/*
 * Results table selection: a list of selected integers and a list of names, each given a facade
 * capped at 200 items. Count is a separate property that this class never updates from either
 * list.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralResultsTableSelection
    {
        public int Count { get; set; }
        public List<int> Selected { get; } = new List<int>();
        public List<string> Names { get; } = new List<string>();
        public StructuralLegacyInt1DFacade SelectedFacade { get; }
        public ResultsTableString1DFacade NamesFacade { get; }

        public StructuralResultsTableSelection()
        {
            // The same limit of 200 is passed to both facades.
            const int maximumItems = 200;
            SelectedFacade = new StructuralLegacyInt1DFacade(Selected, maximumItems);
            NamesFacade = new ResultsTableString1DFacade(Names, maximumItems);
        }
    }
}
