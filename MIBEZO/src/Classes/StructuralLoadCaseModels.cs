/*
 * Holds the settings of one structural load case along with two row tables, modal DOF rows and
 * applied-load rows, that can also be reached through column-style facade properties. The
 * constructor builds each facade over one of the two lists. Where a facade takes getter and setter
 * lambdas, they read or write one field of a row. The facades depend on the lists already
 * existing, which holds because field initializers run before the constructor body. Both lists are
 * get-only, so callers change their contents rather than replace them.
 */
using System.Collections.Generic;
using MIBEZO.Core.Model;

namespace MIBEZO.Classes
{
    /// <summary>
    /// One row of the modal DOF table; a load case keeps these in ModalDofRows.
    /// </summary>
    public class StructuralLoadCaseModalDofRow
    {
        public string Dof { get; set; } = string.Empty;
        public string Spectrum { get; set; } = string.Empty;
        public double Scale { get; set; }
        public double AngleDeg { get; set; }
    }

    public class StructuralLoadCaseAppliedLoadRow
    {
        public int LoadType { get; set; }
        public int LoadName { get; set; }
        public int StaticCorrection { get; set; }
        public double TargetMassParRatio { get; set; }
        public int MaximumCycles { get; set; }
    }

    public class StructuralLoadCase : IStructuralEntity
    {
        public int Index { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Type { get; set; }
        public double SelfWeight { get; set; }
        public string AutoLateral { get; set; } = string.Empty;
        public int Exists { get; set; }

        /// <summary>
        /// Backing rows for DOF, Spectrum, Scale and AngleDeg; being get-only, the list handed to
        /// those facades in the constructor cannot be swapped for another.
        /// </summary>
        public List<StructuralLoadCaseModalDofRow> ModalDofRows { get; } = new List<StructuralLoadCaseModalDofRow>();
        public LoadCaseModalDofStringFacade DOF { get; }
        public LoadCaseModalDofStringFacade Spectrum { get; }
        public LoadCaseModalDofScaleFacade Scale { get; }
        public LoadCaseModalDofAngleFacade AngleDeg { get; }
        /// <summary>
        /// Stored on its own; nothing in this class updates DofNo when rows are added to or removed
        /// from ModalDofRows.
        /// </summary>
        public int DofNo { get; set; }
        public int IsAnyResponse { get; set; }
        public int IsAnyModal { get; set; }
        public string AnyLoadPattern { get; set; } = string.Empty;
        public string CaseAType { get; set; } = string.Empty;
        public string EqCombination { get; set; } = string.Empty;
        public double RsEccentricityRatio { get; set; }
        public int RsIncludeRigid { get; set; }
        public double RsRigidF1 { get; set; }
        public double RsRigidF2 { get; set; }
        public int RsPeriodicRigid { get; set; }
        public double RsDurationTd { get; set; }
        public int EqCombinationD { get; set; }
        public int ModalCase { get; set; }
        public int ModMax { get; set; }
        public int ModMin { get; set; }
        /// <summary>
        /// Three settings here start above zero: the tolerance at 1e-9, and AllowAutoFrequencyShift
        /// and UsePDelta at 1.
        /// </summary>
        public double ModalConvergenceTol { get; set; } = 1e-9;
        public int ModMethod { get; set; }
        public double FrequencyShiftHz { get; set; }
        public double CutoffFrequencyHz { get; set; }
        public int AllowAutoFrequencyShift { get; set; } = 1;
        public int UsePDelta { get; set; } = 1;
        /// <summary>
        /// Like DofNo, a separate count that AppliedLoads.Count does not drive.
        /// </summary>
        public int LoadsAppliedN { get; set; }

        public List<StructuralLoadCaseAppliedLoadRow> AppliedLoads { get; } = new List<StructuralLoadCaseAppliedLoadRow>();
        public LoadCaseAppliedLoadFieldFacade LoadType { get; }
        public LoadCaseAppliedLoadFieldFacade LoadName { get; }
        public LoadCaseAppliedLoadFieldFacade StaticCorrection { get; }
        public LoadCaseAppliedLoadDoubleFacade TargetMassParRatio { get; }
        public LoadCaseAppliedLoadFieldFacade MaximumCycles { get; }

        public StructuralLoadCase()
        {
            // The two string columns share one facade type and differ only in the field their
            // lambdas touch, while Scale and AngleDeg use dedicated facade types built from the
            // list alone.
            DOF = new LoadCaseModalDofStringFacade(ModalDofRows, r => r.Dof, (r, v) => r.Dof = v);
            Spectrum = new LoadCaseModalDofStringFacade(ModalDofRows, r => r.Spectrum, (r, v) => r.Spectrum = v);
            Scale = new LoadCaseModalDofScaleFacade(ModalDofRows);
            AngleDeg = new LoadCaseModalDofAngleFacade(ModalDofRows);
            // The four int columns share LoadCaseAppliedLoadFieldFacade, and TargetMassParRatio,
            // the one double field, takes the double facade type. A new row field needs its own
            // facade built here the same way.
            LoadType = new LoadCaseAppliedLoadFieldFacade(AppliedLoads, r => r.LoadType, (r, v) => r.LoadType = v);
            LoadName = new LoadCaseAppliedLoadFieldFacade(AppliedLoads, r => r.LoadName, (r, v) => r.LoadName = v);
            StaticCorrection = new LoadCaseAppliedLoadFieldFacade(AppliedLoads, r => r.StaticCorrection, (r, v) => r.StaticCorrection = v);
            TargetMassParRatio = new LoadCaseAppliedLoadDoubleFacade(AppliedLoads, r => r.TargetMassParRatio, (r, v) => r.TargetMassParRatio = v);
            MaximumCycles = new LoadCaseAppliedLoadFieldFacade(AppliedLoads, r => r.MaximumCycles, (r, v) => r.MaximumCycles = v);
        }
    }
}
