namespace MIBEZO.Classes
{
    /// <summary>
    /// Structural IFC export. Its static flags (1 = on) are the export choices shared with the
    /// export dialog: element kinds, reinforcement, top/centre placement and the selection scope.
    /// ExportIFC reads them and writes the file through the general IFC writer.
    /// </summary>
    public class IFCclass
    {
        public static int IFCCOLUMNNumberschc = 1;
        public static int IFCBEAMNumberschc = 1;
        public static int IFCMEMBERNumberschc = 1;
        public static int WallNumberschc = 1;
        public static int SlabNumberschc = 1;
        public static int FootingNumberschc = 1;
        public static int ArchWallNumberschc;
        public static int ArchDoorNumberschc;
        public static int ArchWindowNumberschc;
        public static int ArchOpeningNumberschc;
        public static int StairNumberschc;
        public static int FReinforcementchcC;
        public static int FReinforcementchcB;
        /// <summary>Columns placed by their top (1) or centre line (0).</summary>
        public static int FramTopC;
        /// <summary>Beams placed by their top (1) or centre line (0).</summary>
        public static int FramTop;
        public static int FloorTop;
        public static int FootingTop;
        public static int GridSystemchc = 1;
        /// <summary>1 = only the selected elements.</summary>
        public static int AllOrSelected;

        /// <summary>
        /// Writes the structural model to filePath with the current flags.
        /// </summary>
        public void ExportIFC(string filePath)
        {
            ExportOptions options = ExportOptions.FromLegacyFlags(IFCExportMode.Structural);
            IFCRevitWriter.Write(filePath, MainForm.TryGetMainForm(), options);
        }
    }
}
