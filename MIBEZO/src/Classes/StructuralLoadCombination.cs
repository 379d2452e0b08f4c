/*
 * A named load combination with a type and a list of load factor rows, paired with a parallel Temp
 * set of name, type, rows and row count. The constructor builds one name facade and one scale
 * facade over each row list. The list getters are read-only, so each facade is built on the list
 * that the matching property keeps exposing.
 */
using System;
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralLoadCombination : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public List<StructuralLoadFactorRow> LoadFactorRows { get; } = new List<StructuralLoadFactorRow>();
        public int NumberRow { get; set; }
        public LoadFactorRowNameFacade LoadName { get; }
        public LoadFactorRowScaleFacade ScaleFactor { get; }

        public string NameTemp { get; set; } = string.Empty;
        public string TypeTemp { get; set; } = string.Empty;
        public List<StructuralLoadFactorRow> LoadFactorRowsTemp { get; } = new List<StructuralLoadFactorRow>();
        public int NumberRowTemp { get; set; }
        public LoadFactorRowNameFacade LoadNameTemp { get; }
        public LoadFactorRowScaleFacade ScaleFactorTemp { get; }

        /// <summary>
        /// The facades are built here rather than in field initializers because each one needs the
        /// list instance, and that list is created by its own initializer.
        /// </summary>
        public StructuralLoadCombination()
        {
            LoadName = new LoadFactorRowNameFacade(LoadFactorRows);
            ScaleFactor = new LoadFactorRowScaleFacade(LoadFactorRows);
            LoadNameTemp = new LoadFactorRowNameFacade(LoadFactorRowsTemp);
            ScaleFactorTemp = new LoadFactorRowScaleFacade(LoadFactorRowsTemp);
        }
    }
}
