/*
 * Pushover analysis settings: step and iteration limits, control and saving options, and a list of
 * pattern rows. The constructor builds a name facade and a scale facade over that list. Several
 * options get non-zero starting values from their initializers, such as ControlType 1, TargetSa
 * 0.25, saved states between 10 and 100, and IncreacementFactor 1.0. The rest start at zero.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    public class StructuralPushOverSettings
    {
        public int Steps { get; set; }
        public int ControlType { get; set; } = 1;
        public double TargetSa { get; set; } = 0.25;
        public int Do { get; set; }
        public int LoadPattern { get; set; }
        public int ResultsSavedMode { get; set; } = 1;
        public int MinSavedStates { get; set; } = 10;
        public int MaxSavedStates { get; set; } = 100;
        public int SavePositiveDispOnly { get; set; } = 1;
        public int MaxIteration { get; set; }
        public double MaxDisplacement { get; set; }
        public int DisplacementDir { get; set; }
        public int ControlJoint { get; set; }
        public int PatternMode { get; set; }
        public int AutoSoftHinges { get; set; } = 1;
        public int SubdivideAtHinges { get; set; } = 0;
        public int DefaultAutoHingeTable { get; set; } = 1;
        public int DefaultDropAfterE { get; set; } = 1;
        public int MaxIterationMp { get; set; }
        public double IncreacementFactor { get; set; } = 1.0;
        public double MpAccuracy { get; set; }
        /// <summary>
        /// A separate counter that this class never syncs with PatternRows.Count.
        /// </summary>
        public int NumberRow { get; set; }
        public List<StructuralLoadFactorRow> PatternRows { get; } = new List<StructuralLoadFactorRow>();
        public LoadFactorRowNameFacade LoadName { get; }
        public LoadFactorRowScaleFacade ScaleFactor { get; }

        /// <summary>
        /// Both facades receive the same read-only PatternRows list.
        /// </summary>
        public StructuralPushOverSettings()
        {
            LoadName = new LoadFactorRowNameFacade(PatternRows);
            ScaleFactor = new LoadFactorRowScaleFacade(PatternRows);
        }
    }
}
