/*
 * Exports the selected column's reinforcement drawing to a DXF file picked in a save dialog.
 * Messages are in Arabic, Russian or English for Myglobals.TheLanguage values 1, 2 or anything
 * else.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public static class ColumnDxfExporter
    {
        /// <summary>
        /// Returns true only when a file was written. A missing selection, a cancelled dialog or an
        /// exception during export all give false, and an exception is shown as a warning with its
        /// message.
        /// </summary>
        public static bool TryExportWithDialog(ColumnDesignerForm designer)
        {
            if (designer == null || designer.SelectedAamoodForDesign < 1)
            {
                MessageBox.Show(designer,
                    Myglobals.TheLanguage == 1 ? "لا يوجد عمود محدد." :
                    Myglobals.TheLanguage == 2 ? "Колонна не выбрана." :
                    "No column is selected.",
                    "AMS", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "DXF (*.dxf)|*.dxf";
                // Suggests a file name from the column number, for example Column_3.dxf.
                dlg.FileName = "Column_" + designer.SelectedAamoodForDesign + ".dxf";
                dlg.Title = Myglobals.TheLanguage == 1 ? "تصدير تسليح العمود إلى DXF" :
                            Myglobals.TheLanguage == 2 ? "Экспорт армирования колонны в DXF" :
                            "Export column reinforcement to DXF";
                if (dlg.ShowDialog(designer) != DialogResult.OK) return false;

                try
                {
                    Export(designer, dlg.FileName);
                    MessageBox.Show(designer,
                        Myglobals.TheLanguage == 1 ? "تم حفظ الملف:\n" + dlg.FileName :
                        Myglobals.TheLanguage == 2 ? "Файл сохранён:\n" + dlg.FileName :
                        "Saved:\n" + dlg.FileName,
                        "AMS", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(designer, ex.Message, "DXF", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
        }

        /// <summary>
        /// Draws the designer's sections into an in-memory document with Unicode text, then writes
        /// it to path. Errors from drawing or saving reach the caller.
        /// </summary>
        public static void Export(ColumnDesignerForm designer, string path)
        {
            if (designer == null) throw new ArgumentNullException(nameof(designer));
            var doc = new BeamDxfDocument { UnicodeText = true };
            ColumnShopDraw.DrawFromDesigner(doc, designer);
            doc.Save(path);
        }
    }
}
