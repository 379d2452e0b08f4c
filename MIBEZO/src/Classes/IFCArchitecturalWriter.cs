namespace MIBEZO.Classes
{
    /// <summary>Architectural export entry point — same data path as the Revit export.</summary>
    internal sealed class IFCArchitecturalWriter
    {
        /// <summary>
        /// Forwards unchanged to the Revit writer, so both exports produce the same output.
        /// </summary>
        public static void Write(string filePath, MainForm mainForm, ExportOptions options)
        {
            IFCRevitWriter.Write(filePath, mainForm, options);
        }
    }
}
