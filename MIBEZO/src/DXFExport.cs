/*
 * Exports the plan's lines and circles as a minimal DXF file that holds only an ENTITIES section.
 * Export checks the license, asks for a file name through a save dialog, makes sure it ends in
 * .dxf and passes it to WriteFile, showing any exception message in an error box. WriteFile reads
 * the counts from Myglobals and the 1-based LineObject and CircleObject arrays on the main form.
 * It writes each entity on layer 0 as group-code and value line pairs. A private StreamWriter
 * subclass formats every number with the invariant culture.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    public class DXFExport
    {
        /// <summary>
        /// DXF Entities Export from WorkArea
        /// </summary>
        public static void Export()
        {
            // When the license forbids export, a notice is shown and no dialog opens.
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(); return; }
            Form ParentsForm = MainForm.TryGetMainForm();
            SaveFileDialog A = new SaveFileDialog();
            A.InitialDirectory = "e:\\";
            A.Filter = "dxf files (*.dxf)|*.dxf|All files (*.*)|*.*";
            // Index 2 preselects the second filter entry, All files.
            A.FilterIndex = 2;
            A.RestoreDirectory = true;
            if (A.ShowDialog() == DialogResult.OK)
            {
                // An exception thrown while writing, such as one for an unwritable path, is
                // reported in a message box instead of propagating.
                try
                {
                    //initialize File
                    string NamDXF = A.FileName;
                    // Appends the extension unless it is already .dxf in any letter case, so
                    // "plan" becomes "plan.dxf" and "plan.txt" becomes "plan.txt.dxf".
                    if (!string.Equals(Path.GetExtension(NamDXF), ".dxf", StringComparison.OrdinalIgnoreCase)) NamDXF = NamDXF + ".dxf";
                    WriteFile(NamDXF);
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, "DXF Export", MessageBoxButtons.OK, MessageBoxIcon.Error); };
            }
        }

        /// <summary>
        /// Writes the plan's lines and circles to a DXF file. Numbers always use a point as decimal
        /// separator, as DXF readers expect.
        /// </summary>
        public static void WriteFile(string NamDXF)
        {
            Form ParentsForm = MainForm.TryGetMainForm();
                    // Each DXF item is two lines, a group code and then its value; group 0 opens
                    // an entity or a section marker.
                    StreamWriter s = new InvariantStreamWriter(NamDXF);
                    s.WriteLine(0);
                    s.WriteLine("SECTION");
                    s.WriteLine(2);
                    s.WriteLine("ENTITIES");
                    //save lines
                    for (int i = 1; i <= Myglobals.LineObjectNumber; i++)
                    {
                        // The arrays are 1-based and run to the stored count inclusive. Each line
                        // goes on layer 0 (code 8), with its start point in codes 10/20 and its
                        // end point in 11/21; Z values are not written.
                        s.WriteLine(0);
                        s.WriteLine("LINE");
                        s.WriteLine(8);
                        s.WriteLine("0");
                        s.WriteLine(10);
                        s.WriteLine(((MainForm)ParentsForm).LineObject[i].X1Real);
                        s.WriteLine(20);
                        s.WriteLine(((MainForm)ParentsForm).LineObject[i].Y1Real);
                        s.WriteLine(11);
                        s.WriteLine(((MainForm)ParentsForm).LineObject[i].X2Real);
                        s.WriteLine(21);
                        s.WriteLine(((MainForm)ParentsForm).LineObject[i].Y2Real);
                    }
                    //save circles
                    for (int i = 1; i <= Myglobals.CircleObjectNumber; i++)
                    {
                        s.WriteLine(0);
                        s.WriteLine("CIRCLE");
                        s.WriteLine(8);
                        s.WriteLine("0");
                        s.WriteLine(10);
                        s.WriteLine(((MainForm)ParentsForm).CircleObject[i].XReal);
                        s.WriteLine(20);
                        s.WriteLine(((MainForm)ParentsForm).CircleObject[i].YReal);
                        s.WriteLine(40);
                        // Code 40 holds the radius, so a diameter of 4 is written as 2.
                        s.WriteLine(((MainForm)ParentsForm).CircleObject[i].Diameter / 2);
                    }
                    // Closes the ENTITIES section and ends the file.
                    s.WriteLine(0);
                    s.WriteLine("ENDSEC");
                    s.WriteLine(0);
                    s.WriteLine("EOF");
                    s.Close();
        }

        /// <summary>A file writer that formats numbers with the invariant culture.</summary>
        private class InvariantStreamWriter : StreamWriter
        {
            public InvariantStreamWriter(string path) : base(path) { }
            /// <summary>
            /// WriteLine(double) formats through FormatProvider, so 1.5 is written as "1.5" even
            /// under a culture that uses a decimal comma.
            /// </summary>
            public override IFormatProvider FormatProvider { get { return System.Globalization.CultureInfo.InvariantCulture; } }
        }
    }
}
