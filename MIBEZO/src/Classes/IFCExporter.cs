/*
 * Turns export settings into an IFC file. IFCExporter.Export checks the output path and copies
 * ExportOptions into static IFCclass flags. It then hands off by mode to the Sapfir, architectural
 * or Revit writer, or to IFCclass itself. Problems are shown in a message box and also returned in
 * ExportResult. ExportOptions converts between its boolean properties and those static 0/1 flags
 * in both directions.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO.Classes
{
    /// <summary>
    /// Every Include and placement flag defaults to false, Mode to Structural and Schema to IFC2X3,
    /// while the two rebar index sets start as null.
    /// </summary>
    public class ExportOptions
    {
        public IFCExportMode Mode { get; set; } = IFCExportMode.Structural;
        public bool IncludeColumns { get; set; }
        public bool IncludeBeams { get; set; }
        public bool IncludeMembers { get; set; }
        public bool IncludeWalls { get; set; }
        public bool IncludeSlabs { get; set; }
        public bool IncludeFootings { get; set; }
        public bool IncludeArchitecturalWalls { get; set; }
        public bool IncludeDoors { get; set; }
        public bool IncludeWindows { get; set; }
        public bool IncludeOpenings { get; set; }
        public bool IncludeStairs { get; set; }
        public bool IncludeColumnRebar { get; set; }
        public bool IncludeBeamRebar { get; set; }
        public bool IncludeStirrups { get; set; }
        public bool ColumnPlacementTop { get; set; }
        public bool BeamPlacementTop { get; set; }
        public bool FloorPlacementTop { get; set; }
        public bool FootingPlacementTop { get; set; }
        public bool IncludeGrid { get; set; }
        public bool SelectedOnly { get; set; }
        public string Schema { get; set; } = "IFC2X3";
        public System.Collections.Generic.HashSet<int> ColumnRebarIndices { get; set; }
        public System.Collections.Generic.HashSet<int> BeamRebarIndices { get; set; }

        /// <summary>
        /// Any nonzero static flag reads as true. IncludeStirrups, Schema and the rebar index sets
        /// have no static counterpart in this mapping, so they keep their defaults.
        /// </summary>
        public static ExportOptions FromLegacyFlags(IFCExportMode mode)
        {
            return new ExportOptions
            {
                Mode = mode,
                IncludeColumns = IFCclass.IFCCOLUMNNumberschc != 0,
                IncludeBeams = IFCclass.IFCBEAMNumberschc != 0,
                IncludeMembers = IFCclass.IFCMEMBERNumberschc != 0,
                IncludeWalls = IFCclass.WallNumberschc != 0,
                IncludeSlabs = IFCclass.SlabNumberschc != 0,
                IncludeFootings = IFCclass.FootingNumberschc != 0,
                IncludeArchitecturalWalls = IFCclass.ArchWallNumberschc != 0,
                IncludeDoors = IFCclass.ArchDoorNumberschc != 0,
                IncludeWindows = IFCclass.ArchWindowNumberschc != 0,
                IncludeOpenings = IFCclass.ArchOpeningNumberschc != 0,
                IncludeStairs = IFCclass.StairNumberschc != 0,
                IncludeColumnRebar = IFCclass.FReinforcementchcC != 0,
                IncludeBeamRebar = IFCclass.FReinforcementchcB != 0,
                ColumnPlacementTop = IFCclass.FramTopC != 0,
                BeamPlacementTop = IFCclass.FramTop != 0,
                FloorPlacementTop = IFCclass.FloorTop != 0,
                FootingPlacementTop = IFCclass.FootingTop != 0,
                IncludeGrid = IFCclass.GridSystemchc != 0,
                SelectedOnly = IFCclass.AllOrSelected != 0
            };
        }

        /// <summary>
        /// Writes 1 or 0 to the static IFCclass flags using the same mapping as FromLegacyFlags, so
        /// stirrups, schema and the index sets are not carried across.
        /// </summary>
        public void ApplyToLegacyFlags()
        {
            IFCclass.IFCCOLUMNNumberschc = IncludeColumns ? 1 : 0;
            IFCclass.IFCBEAMNumberschc = IncludeBeams ? 1 : 0;
            IFCclass.IFCMEMBERNumberschc = IncludeMembers ? 1 : 0;
            IFCclass.WallNumberschc = IncludeWalls ? 1 : 0;
            IFCclass.SlabNumberschc = IncludeSlabs ? 1 : 0;
            IFCclass.FootingNumberschc = IncludeFootings ? 1 : 0;
            IFCclass.ArchWallNumberschc = IncludeArchitecturalWalls ? 1 : 0;
            IFCclass.ArchDoorNumberschc = IncludeDoors ? 1 : 0;
            IFCclass.ArchWindowNumberschc = IncludeWindows ? 1 : 0;
            IFCclass.ArchOpeningNumberschc = IncludeOpenings ? 1 : 0;
            IFCclass.StairNumberschc = IncludeStairs ? 1 : 0;
            IFCclass.FReinforcementchcC = IncludeColumnRebar ? 1 : 0;
            IFCclass.FReinforcementchcB = IncludeBeamRebar ? 1 : 0;
            IFCclass.FramTopC = ColumnPlacementTop ? 1 : 0;
            IFCclass.FramTop = BeamPlacementTop ? 1 : 0;
            IFCclass.FloorTop = FloorPlacementTop ? 1 : 0;
            IFCclass.FootingTop = FootingPlacementTop ? 1 : 0;
            IFCclass.GridSystemchc = IncludeGrid ? 1 : 0;
            IFCclass.AllOrSelected = SelectedOnly ? 1 : 0;
        }
    }

    /// <summary>
    /// Cancelled leaves IsSuccess false, so a caller must check IsCancelled to tell a cancel from a
    /// failure; Export in this class never returns it.
    /// </summary>
    public class ExportResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsCancelled { get; set; }

        public static ExportResult Success() => new ExportResult { IsSuccess = true };
        public static ExportResult Failure(string message) => new ExportResult { IsSuccess = false, ErrorMessage = message };
        public static ExportResult Cancelled() => new ExportResult { IsCancelled = true };
    }

    public class IFCExporter
    {
        private readonly MainForm _mainForm;
        private readonly LanguageSettings _language;
        private readonly ExportOptions _options;

        /// <summary>
        /// mainForm and language are required, and missing options fall back to a new ExportOptions
        /// with every Include flag off.
        /// </summary>
        public IFCExporter(MainForm mainForm, LanguageSettings language, ExportOptions options = null)
        {
            _mainForm = mainForm ?? throw new ArgumentNullException(nameof(mainForm));
            _language = language ?? throw new ArgumentNullException(nameof(language));
            _options = options ?? new ExportOptions();
        }

        /// <summary>
        /// Returns Failure after showing a message box when the path fails validation or writing
        /// throws. The dialog adds a localized prefix, but the returned result keeps only the
        /// exception message.
        /// </summary>
        public ExportResult Export(string filePath)
        {
            try
            {
                if (!ValidateOutput(filePath, out string validationError))
                {
                    ShowErrorMessage(validationError);
                    return ExportResult.Failure(validationError);
                }

                // This must run before writing because IFCclass.ExportIFC receives only the path,
                // so the selected element kinds reach it only through these static flags. With
                // default options this sets every flag to 0.
                _options.ApplyToLegacyFlags();

                WriteIfc(filePath, _options.Mode, _mainForm, _options);

                return ExportResult.Success();
            }
            catch (Exception ex)
            {
                string message = GetLocalizedString("ExportFailed") + " " + ex.Message;
                ShowErrorMessage(message);
                return ExportResult.Failure(ex.Message);
            }
        }

        /// <summary>
        /// Sapfir and SketchUp share one writer, and every mode not matched here, Structural
        /// included, goes to IFCclass.
        /// </summary>
        private static void WriteIfc(string filePath, IFCExportMode mode, MainForm mainForm, ExportOptions options)
        {
            if (mode == IFCExportMode.Sapfir || mode == IFCExportMode.SketchUp)
            {
                IFCSapfirWriter.Write(filePath, mainForm, options);
                return;
            }

            if (mode == IFCExportMode.Architectural)
            {
                IFCArchitecturalWriter.Write(filePath, mainForm, options);
                return;
            }

            if (mode == IFCExportMode.Revit)
            {
                IFCRevitWriter.Write(filePath, mainForm, options);
                return;
            }

            var ifcClass = new IFCclass();
            ifcClass.ExportIFC(filePath);
        }

        /// <summary>
        /// Checks in order for a non-blank path, an extension of .ifc, .ifcxml or .ifczip in any
        /// letter case, and an existing folder. A bare file name has an empty directory part, so it
        /// passes the folder check.
        /// </summary>
        private bool ValidateOutput(string filePath, out string errorMessage)
        {
            errorMessage = null;

            if (string.IsNullOrWhiteSpace(filePath))
            {
                errorMessage = GetLocalizedString("FileNotSpecified");
                return false;
            }

            string ext = Path.GetExtension(filePath);
            // Normalises a null extension to empty so the lower-casing below can't fail.
            if (string.IsNullOrEmpty(ext)) ext = "";
            ext = ext.ToLowerInvariant();
            if (ext != ".ifc" && ext != ".ifcxml" && ext != ".ifczip")
            {
                errorMessage = GetLocalizedString("InvalidFileFormat");
                return false;
            }

            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                errorMessage = GetLocalizedString("DirectoryNotExists");
                return false;
            }

            return true;
        }

        /// <summary>
        /// An unknown key comes back as the key itself, so a missing translation shows the key
        /// instead of failing.
        /// </summary>
        private string GetLocalizedString(string key)
        {
            return _language.GetString(key);
        }

        /// <summary>
        /// Shows a modal error dialog with a localized title, and Export waits until it is closed.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            MessageBox.Show(
                message,
                GetLocalizedString("ErrorTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
