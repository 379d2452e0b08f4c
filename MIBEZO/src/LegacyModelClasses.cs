/*
 * Exposes static classes that give older code global, field-style access to model settings and
 * counts. The load-factor properties read from and write to LoadsStoreAccess, and each write calls
 * MarkDirty after storing the value. Each Number property on the shell and architectural classes
 * reads the count of one collection in the model held by StructuralModelStore.Instance, so the
 * count is recomputed on every get. Its setter clamps negative input to zero and, for a positive
 * count, asks the matching store-access helper to ensure that capacity. The remaining members are
 * plain static fields that hold display and selection state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO;

namespace MIBEZO
{
    /// <summary>
    /// Static facade over the reducible load factors kept by LoadsStoreAccess; it holds no state of
    /// its own.
    /// </summary>
    class ReducableLoadFactors
    {
        public static int Reducable
        {
            get => MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.Reducible;
            // The value is assigned before MarkDirty is called, so the flag is raised only once
            // the store holds the new value; reading through a getter never marks anything.
            set
            {
                MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.Reducible = value;
                MIBEZO.Core.Model.LoadsStoreAccess.MarkDirty();
            }
        }

        public static int AxialOnly
        {
            get => MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.AxialOnly;
            set
            {
                MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.AxialOnly = value;
                MIBEZO.Core.Model.LoadsStoreAccess.MarkDirty();
            }
        }

        public static int FactoredNumbers
        {
            get => MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.FactoredNumbers;
            set
            {
                MIBEZO.Core.Model.LoadsStoreAccess.ReducibleLoadFactors.FactoredNumbers = value;
                MIBEZO.Core.Model.LoadsStoreAccess.MarkDirty();
            }
        }
    }

    /// <summary>
    /// Plain static counters and flags with no store behind them: writes here are not marked dirty,
    /// and values start at zero and last only as long as the process.
    /// </summary>
    class GridLine
    {
        public static int Number2d;
        public static int Numberelev;
        public static int Number3d;
        public static int VisibleAs;
        public static int OnX;
        public static int OnY;
        public static int OnXY;
    }

    /// <summary>
    /// Same kind of unbacked static counters as GridLine, also defaulting to zero.
    /// </summary>
    class GridPoint
    {
        public static int Number3d;
        public static int Number2d;
        public static int Numberelev;
    }

    class Shell
    {
        /// <summary>
        /// Overwritten by every get of Number, so it only mirrors the last count read or the last
        /// clamped value set.
        /// </summary>
        private static int _number;

        public static int Number
        {
            // Reads the live count of ShellElements on each call instead of trusting _number, so
            // elements added through other code show up at once.
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellElements.Count;
                return _number;
            }
            set
            {
                // Negative input is clamped; for example, setting -3 stores 0 and skips the
                // capacity call below.
                _number = value < 0 ? 0 : value;

                var elements = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellElements;
                while (elements.Count > _number)
                    elements.RemoveAt(elements.Count);

                // The capacity helper is called only for a positive count; setting 0 never reaches
                // it.
                if (_number > 0)
                    MIBEZO.Core.Model.ShellStoreAccess.EnsureShellCapacity(_number);
            }
        }

        public static int ShowPower;
        public static int Localaxis;
        public static int UniqueName;
        /// <summary>
        /// Starts at 1, while the other int display fields in this class without an initializer
        /// start at 0.
        /// </summary>
        public static int EdgeReleasesShow = 1;

        /// <summary>
        /// True only when both checks hold; for example, a show-power result of 1 with
        /// LoadDisplayMode 2 gives false. The first check goes through
        /// StructuralModelAnalysisBridge rather than the ShowPower field above, so assigning
        /// ShowPower alone does not change this result.
        /// </summary>
        public static bool WantsTemperatureLoads
        {
            get
            {
                return MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetShellShowPower() == 1
                    && LoadDisplayMode == 3;
            }
        }

        public static int SectionsShow;
        public static int MaterialShow;
        public static int SelectedforProp;

        /// <summary>
        /// Compared with 3 by WantsTemperatureLoads; nothing in this class checks it against a
        /// range.
        /// </summary>
        public static int LoadDisplayMode;
        public static int LoadDisplayIncludeUniform = 1;
        public static int LoadDisplayIncludeNonUniform = 1;
        public static int LoadDisplayAs3DShape;

        /// <summary>
        /// Starts at 5; nothing here limits which values it may take.
        /// </summary>
        public static int LoadDisplayDirection = 5;
    }

    class ArchWallS
    {
        /// <summary>
        /// Same count-mirroring pattern as Shell, backed by ArchWallSections and
        /// EnsureArchWallCapacity.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchWallSections.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var sections = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchWallSections;
                while (sections.Count > _number)
                    sections.RemoveAt(sections.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchWallStoreAccess.EnsureArchWallCapacity(_number);
            }
        }

        public static int Selected;
        public static int Numberd;
        public static int SelectedToDraw;
        public static int ShellArchInversed;
        public static double HeightTodraw;
        /// <summary>
        /// Starts null until some caller assigns it.
        /// </summary>
        public static string DirectionTodraw;
    }

    public static class ArchDoorS
    {
        /// <summary>
        /// Number reads ArchDoorTypes.Count on each get; its setter clamps and then calls
        /// EnsureDoorTypeCapacity for a positive count.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchDoorTypes.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var types = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchDoorTypes;
                while (types.Count > _number)
                    types.RemoveAt(types.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoorTypeCapacity(_number);
            }
        }

        public static int Selected;
        /// <summary>
        /// Starts at 1 rather than 0, as SelectedToDraw also does in ArchWindowS and ArchOpeningS.
        /// </summary>
        public static int SelectedToDraw = 1;
        public static int SwingSideToDraw;
        public static int SwingOutToDraw;
    }

    public static class ArchWindowS
    {
        private static int _number;

        /// <summary>
        /// Mirrors ArchWindowTypes.Count; a positive set goes to EnsureWindowTypeCapacity.
        /// </summary>
        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchWindowTypes.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var types = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchWindowTypes;
                while (types.Count > _number)
                    types.RemoveAt(types.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureWindowTypeCapacity(_number);
            }
        }

        public static int Selected;
        public static int SelectedToDraw = 1;
    }

    public static class ShellArchDoor
    {
        /// <summary>
        /// Holds only a count; the door entries themselves live in ShellArchDoors, and a positive
        /// set calls EnsureDoorCapacity.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchDoors.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var doors = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchDoors;
                while (doors.Count > _number)
                    doors.RemoveAt(doors.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureDoorCapacity(_number);
            }
        }
    }

    public static class ShellArchWindow
    {
        /// <summary>
        /// Same pattern over ShellArchWindows, with EnsureWindowCapacity for positive counts.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchWindows.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var windows = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchWindows;
                while (windows.Count > _number)
                    windows.RemoveAt(windows.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureWindowCapacity(_number);
            }
        }
    }

    public static class ArchOpeningS
    {
        private static int _number;

        /// <summary>
        /// Mirrors ArchOpeningTypes.Count; a positive set calls EnsureOpeningTypeCapacity.
        /// </summary>
        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchOpeningTypes.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var types = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ArchOpeningTypes;
                while (types.Count > _number)
                    types.RemoveAt(types.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureOpeningTypeCapacity(_number);
            }
        }

        public static int Selected;
        public static int SelectedToDraw = 1;
    }

    public static class ShellArchOpening
    {
        /// <summary>
        /// Same pattern over ShellArchOpenings, with EnsureOpeningCapacity for positive counts.
        /// </summary>
        private static int _number;

        public static int Number
        {
            get
            {
                _number = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchOpenings.Count;
                return _number;
            }
            set
            {
                _number = value < 0 ? 0 : value;

                var openings = MIBEZO.Core.Model.StructuralModelStore.Instance.Model.ShellArchOpenings;
                while (openings.Count > _number)
                    openings.RemoveAt(openings.Count);

                if (_number > 0)
                    MIBEZO.Core.Model.ArchOpeningStoreAccess.EnsureOpeningCapacity(_number);
            }
        }
    }

}
