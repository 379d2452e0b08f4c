/*
 * Gives static access to the mass-source, pushover and P-Delta settings objects held by the
 * StructuralModelStore singleton. It can fill any of them that are null with fresh defaults, and
 * it builds copies field by field plus their load-name and scale-factor rows. The two indexer
 * facades reach a row object through a delegate that is called again on every access, so they
 * follow whatever object the delegate currently returns. Only the facade setters mark the store
 * dirty; initialization and cloning do not.
 */
using System;
using MIBEZO.Classes;

namespace MIBEZO.Core.Model
{
    /// <summary>
    /// Централен достъп до <see cref="StructuralMassSourceSettings"/>, <see cref="StructuralPushOverSettings"/>
    /// и <see cref="StructuralPDeltaSettings"/> в Store, с инициализация и копиране.
    /// </summary>
    public static class AnalysisSettingsStoreAccess
    {
        /// <summary>
        /// Highest pattern row that the CopyPatternRows overloads copy; their loops run from 1 to
        /// this value inclusive, so they never copy row 0.
        /// </summary>
        public const int MaxPatternIndex = 100;

        /// <summary>
        /// Reads through to the current model on each access, so it returns null until
        /// EnsureAnalysisSettingsInitialized has run for a model whose settings were null.
        /// </summary>
        public static StructuralMassSourceSettings MassSourceSettings => StructuralModelStore.Instance.Model.MassSourceSettings;
        public static StructuralPushOverSettings PushOverSettings => StructuralModelStore.Instance.Model.PushOverSettings;
        public static StructuralPDeltaSettings PDeltaSettings => StructuralModelStore.Instance.Model.PDeltaSettings;

        /// <summary>
        /// Replaces only the settings objects that are null and leaves existing ones with their
        /// values, so repeated calls change nothing further.
        /// </summary>
        public static void EnsureAnalysisSettingsInitialized()
        {
            StructuralModel m = StructuralModelStore.Instance.Model;
            if (m.MassSourceSettings == null)
                m.MassSourceSettings = new StructuralMassSourceSettings();
            if (m.PushOverSettings == null)
                m.PushOverSettings = new StructuralPushOverSettings();
            if (m.PDeltaSettings == null)
                m.PDeltaSettings = new StructuralPDeltaSettings();
        }

        /// <summary>
        /// Shared by both facades below so that every write through them flags the store as
        /// changed.
        /// </summary>
        internal static void MarkDirty() => StructuralModelStore.Instance.MarkDirty();

        /// <summary>
        /// A null source gives a new default object rather than null. Scalar properties are
        /// assigned in the initializer, and CopyPatternRows copies the pattern rows afterwards;
        /// SpecifiedLoadPatterns gets whatever value the source holds.
        /// </summary>
        public static StructuralMassSourceSettings CloneMassSourceSettings(StructuralMassSourceSettings source)
        {
            if (source == null)
                return new StructuralMassSourceSettings();
            var clone = new StructuralMassSourceSettings
            {
                Name = source.Name,
                Number = source.Number,
                Default = source.Default,
                ElementSelfMass = source.ElementSelfMass,
                AdditionalMass = source.AdditionalMass,
                SpecifiedLoadPatterns = source.SpecifiedLoadPatterns,
                IncludeLateral = source.IncludeLateral,
                IncludeVertical = source.IncludeVertical,
                LumpLateral = source.LumpLateral,
                PatternsNumber = source.PatternsNumber,
            };
            // The rows are reached through the LoadName and ScaleFactor indexers, so they are
            // copied one index at a time after the clone is built.
            CopyPatternRows(source, clone);
            return clone;
        }

        /// <summary>
        /// Same null handling and two-phase copy as the mass-source clone, covering the pushover
        /// scalars and then rows 1 to MaxPatternIndex.
        /// </summary>
        public static StructuralPushOverSettings ClonePushOverSettings(StructuralPushOverSettings source)
        {
            if (source == null)
                return new StructuralPushOverSettings();
            var clone = new StructuralPushOverSettings
            {
                Steps = source.Steps,
                Do = source.Do,
                LoadPattern = source.LoadPattern,
                MaxIteration = source.MaxIteration,
                MaxIterationMp = source.MaxIterationMp,
                MaxDisplacement = source.MaxDisplacement,
                DisplacementDir = source.DisplacementDir,
                ControlJoint = source.ControlJoint,
                ControlType = source.ControlType,
                PatternMode = source.PatternMode,
                TargetSa = source.TargetSa,
                ResultsSavedMode = source.ResultsSavedMode,
                MinSavedStates = source.MinSavedStates,
                MaxSavedStates = source.MaxSavedStates,
                SavePositiveDispOnly = source.SavePositiveDispOnly,
                AutoSoftHinges = source.AutoSoftHinges,
                SubdivideAtHinges = source.SubdivideAtHinges,
                DefaultAutoHingeTable = source.DefaultAutoHingeTable,
                DefaultDropAfterE = source.DefaultDropAfterE,
                MpAccuracy = source.MpAccuracy,
                IncreacementFactor = source.IncreacementFactor,
                NumberRow = source.NumberRow,
            };
            CopyPatternRows(source, clone);
            return clone;
        }

        public static StructuralPDeltaSettings ClonePDeltaSettings(StructuralPDeltaSettings source)
        {
            if (source == null)
                return new StructuralPDeltaSettings();
            var clone = new StructuralPDeltaSettings
            {
                Do = source.Do,
                Tolerance = source.Tolerance,
                NumberRow = source.NumberRow,
            };
            CopyPatternRows(source, clone);
            return clone;
        }

        /// <summary>
        /// There is one overload per settings type, each running the same loop. With
        /// MaxPatternIndex at 100, it copies LoadName[1] through LoadName[100] and ScaleFactor[1]
        /// through ScaleFactor[100].
        /// </summary>
        private static void CopyPatternRows(StructuralMassSourceSettings source, StructuralMassSourceSettings clone)
        {
            for (int i = 1; i <= MaxPatternIndex; i++)
            {
                clone.LoadName[i] = source.LoadName[i];
                clone.ScaleFactor[i] = source.ScaleFactor[i];
            }
        }

        private static void CopyPatternRows(StructuralPushOverSettings source, StructuralPushOverSettings clone)
        {
            for (int i = 1; i <= MaxPatternIndex; i++)
            {
                clone.LoadName[i] = source.LoadName[i];
                clone.ScaleFactor[i] = source.ScaleFactor[i];
            }
        }

        private static void CopyPatternRows(StructuralPDeltaSettings source, StructuralPDeltaSettings clone)
        {
            for (int i = 1; i <= MaxPatternIndex; i++)
            {
                clone.LoadName[i] = source.LoadName[i];
                clone.ScaleFactor[i] = source.ScaleFactor[i];
            }
        }
    }

    /// <summary>Repointable фасада за LoadFactorRow scale масиви; записът маркира Store като променен.</summary>
    public sealed class AnalysisSettingsScaleFacade
    {
        /// <summary>
        /// Called on every get and set rather than captured once, so the facade keeps up if the row
        /// object is replaced.
        /// </summary>
        private readonly Func<LoadFactorRowScaleFacade> _facade;

        public AnalysisSettingsScaleFacade(Func<LoadFactorRowScaleFacade> facade) =>
            _facade = facade ?? throw new ArgumentNullException(nameof(facade));

        public double this[int index]
        {
            get => _facade()[index];
            // The value is written first and MarkDirty follows; reads never mark the store.
            set
            {
                _facade()[index] = value;
                AnalysisSettingsStoreAccess.MarkDirty();
            }
        }
    }

    public sealed class AnalysisSettingsNameFacade
    {
        private readonly Func<LoadFactorRowNameFacade> _facade;

        public AnalysisSettingsNameFacade(Func<LoadFactorRowNameFacade> facade) =>
            _facade = facade ?? throw new ArgumentNullException(nameof(facade));

        public string this[int index]
        {
            get => _facade()[index];
            // Works like the scale facade: it writes through the current name row, then flags the
            // store dirty.
            set
            {
                _facade()[index] = value;
                AnalysisSettingsStoreAccess.MarkDirty();
            }
        }
    }
}
