/*
 * Lists "None" followed by the names of the area springs found for indices 1 through
 * AreaSpring.Number, and writes the selected list position as the spring index of every selected
 * shell. OK and Apply both run assignme; OK then closes. When at least one shell changed, the file
 * is flagged, the main form rebuilds its temp files and updates its selection and list, and the
 * 2D, elevation and 3D views are redrawn. OK and Apply are disabled while the analysis flag is 1.
 */
using System;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ShellAssignmentSpringsForm
    {
        /// <summary>
        /// Resolved once, when the form object is constructed, and cast to MainForm inside
        /// assignme.
        /// </summary>
        Form mainForm = MainForm.TryGetMainForm();

        // listbox select first item by default
        // print all existing Area spring names in listbox1

        private void ShellAssignmentSpringsForm_Load(object sender, EventArgs e)
        {
            // multilingual part
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "إسناد النوابض المساحية";
                button1.Text = "إدخال";
                button2.Text = "إغلاق";
                button3.Text = "تطبيق";

            }

            //-----------------
            listBox1.Items.Add("None");
            // Indices that TryGetAreaSpring cannot resolve add no item, so a list position matches
            // its spring index only while every lower index resolved.
            for (int i = 1; i <= AreaSpring.Number; i++)
            {

                if (SpringStoreAccess.TryGetAreaSpring(i, out StructuralAreaSpring a))
                    listBox1.Items.Add(a.Name);
            }
            // Position 0 is "None", so applying without a choice writes index 0 to each selected
            // shell.
            listBox1.SetSelected(0, true);

            if (Myglobals.IfAnalysis == 1)
            {
                button1.Enabled = false;
                button3.Enabled = false;
            }



        }

        private void button1_Click(object sender, EventArgs e)
        {
            assignme();
            Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            assignme();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void assignme()
        {
            // selected item of list box => spring index
            int index = listBox1.SelectedIndex;
            int fileischanged = 0;
            // Shells are numbered from 1 up to GetShellCount inclusive.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                {
                    fileischanged = 1;

                    StructuralModelAnalysisBridge.SetShellSpringIndex(i, index);
                    // Each shell is committed right after its index is set.
                    StructuralModelMutationService.CommitShell(i);
                }
            }

            // With no selected shell nothing is flagged, rebuilt or redrawn, and no message is
            // shown.
            if (fileischanged == 1)
            {
                Myglobals.TheFileIsChanged = 1;
                ((MainForm)mainForm).MakeTempFiles(true);
                ((MainForm)mainForm).SellectStructur(0);
                ((MainForm)mainForm).FillSellectedList();
                DROWcls drw = new DROWcls();
                drw.Render2d();
                drw.Renderelev();
                drw.Render3d();
            }






        }
    }
}
