/*
 * Lets the user pick one or more groups from a list and select or deselect the model elements in
 * them. On load the list is filled with group names so that each list index equals the group
 * number stored on elements, and captions are localised for language codes 1 and 2. Select and
 * Deselect call selectVoid with 1 or 0, which walks frames, stairs, shells and arch walls,
 * touching only those that pass its visibility and per-kind filters. If list index 0 is among the
 * chosen items, every element that passes is affected; otherwise only elements that list a chosen
 * group are. When anything was set, the 2D, 3D and elevation views are redrawn and the main form's
 * selected list is refilled.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using MIBEZO.Core.Model;
using ETABSv1;


using Tao.OpenGl;
using Newtonsoft.Json;
using System.Numerics;
using Autodesk.AutoCAD.Interop.Common;
namespace MIBEZO
{
    public partial class SelectbyGroupsForm : Form
    {
        /// <summary>
        /// Taken once when the form is built; the stair code casts it to MainForm to reach
        /// StairElement and FillSellectedList.
        /// </summary>
        private Form F = MainForm.TryGetMainForm();
        public SelectbyGroupsForm()
        {
            InitializeComponent();
        }

        private void SelectbyGroupsForm_Load(object sender, EventArgs e)
        {
            // Any language code other than 1 or 2 keeps the captions set in the designer.
            if (Myglobals.TheLanguage == 1)
            {

                this.Text = "اختيار حسب المجموعات";
                button2.Text = "تحديد";
                button1.Text = "إلغاء تحديد";
                button3.Text = "إغلاق";
            }
            if (Myglobals.TheLanguage == 2)
            {

                this.Text = "Выбор по группам";
                button2.Text = "Выбрать";
                button1.Text = "Снять выбор";
                button3.Text = "Закрыть";
            }
            // Items go in as Name[0], then Name[1] to Name[Number], so a list index is also the
            // group number that elements store in their group lists, and Name must hold at least
            // Number + 1 entries.
            listBox1.Items.Add(GroupsElements.Name[0]);
            for (int i = 1; i <= GroupsElements.Number; i++)
            {
                listBox1.Items.Add(GroupsElements.Name[i]);
            }
            // Preselects index 0, so pressing Select straight away takes the whole-model path in
            // selectVoid.
            listBox1.SelectedIndex = 0;


        }
        /// <summary>
        /// hala is the value written into each element's Selected state: the Select button passes 1
        /// and Deselect passes 0.
        /// </summary>
        private void selectVoid(int hala)
        {
                

            int SelectGroupIndex;// index of the selected group
            // Set to 1 as soon as any element is written, even if its state already equalled hala;
            // it alone decides whether the views are redrawn at the end.
            int changed = 0;
            int found = 0;
            // Only checks whether index 0 is among the chosen items; if it is, the other chosen
            // groups are ignored.
            for (int k = 0; k < listBox1.SelectedItems.Count; k++)
            {
                SelectGroupIndex = listBox1.SelectedIndices[k];
                if (SelectGroupIndex == 0)
                {
                    found = 1;
                    break;
                }
            }
            if (found == 1)
            {
                for (int i = 1; i <= MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                   
                    // Frames are touched only when their Visible value is 0 and their type is 1, 2
                    // or 3 with the matching NotInVeiw flag at 0; any other type is never changed.
                    if (StructuralModelAnalysisBridge.GetFrameVisible(i) == 0)
                    {
                        if ( (Myglobals.NotInVeiwBeam == 0&StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                            || (Myglobals.NotInVeiwColumn == 0& StructuralModelAnalysisBridge.GetFrameType(i) == 2)
                            || (Myglobals.NotInVeiwBrace == 0 & StructuralModelAnalysisBridge.GetFrameType(i) == 3))
                        {
                            changed = 1;
                            StructuralModelAnalysisBridge.SetFrameSelected(i, hala);
                        }
                    }

                }
                // Stairs are skipped entirely unless NotInVeiwST is 0.
                if (Myglobals.NotInVeiwST == 0)
                {


                    for (int i = 1; i <= Stair.Number; i++)
                    {

                        if (((MainForm)F).StairElement[i].Visible == 0)
                        {
                            changed = 1;
                            ((MainForm)F).StairElement[i].Selected = hala;
                        }

                    }


                }

                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    
                    // Shells have no NotInVeiw flag; they are filtered only by plan-view activity
                    // with a 1e-3 tolerance, and each of the shell's lines, numbered from 1 to its
                    // point count, takes the same state as the shell.
                    if (StructuralModelAnalysisBridge.IsShellActiveInPlanView(i, 1e-3))
                    {
                        changed = 1;
                        StructuralModelAnalysisBridge.SetShellSelected(i, hala);
                        for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++) StructuralModelAnalysisBridge.SetShellSelectedLine(i, j, hala);

                    }
                }
                if (Myglobals.NotInVeiwAW == 0)
                {
                    // Holds the wall numbers 1 to Number; slot 0 stays 0 and the x != 0 test drops
                    // it, so only real walls are matched to their arch.
                    int[] LineNamberInside = new int[SurfaceArchWall.Number + 1];
                    for (int i = 1; i <= SurfaceArchWall.Number; i++) LineNamberInside[i] = i;
                    for (int i = 1; i <= ShellArch.Number; i++)
                    {

                        if (Core.Model.ShellArchStoreAccess.EnsureShellArch(i).Visible == 0)
                        {
                            changed = 1;
                            Core.Model.ShellArchStoreAccess.EnsureShellArch(i).Selected = hala;
                            // Gathers the arch-wall surfaces whose InShellArch is this arch, so
                            // they follow the arch's selection; the scan covers every wall for
                            // each arch.
                            var scope = LineNamberInside.Where(x => x != 0 && SurfaceArchWall.InShellArch[x] == i).ToArray();
                            for (int j = 0; j < scope.Length; j++) SurfaceArchWall.Selected[scope[j]] = hala;
                        }
                    }
                }
            }
            else
            {
                 for (int i = 1;i <=StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                   
                    if (StructuralModelAnalysisBridge.GetFrameVisible(i) == 0)
                    {
                        if ((Myglobals.NotInVeiwBeam == 0 & StructuralModelAnalysisBridge.GetFrameType(i) == 1)
                            || (Myglobals.NotInVeiwColumn == 0 & StructuralModelAnalysisBridge.GetFrameType(i) == 2)
                            || (Myglobals.NotInVeiwBrace == 0 & StructuralModelAnalysisBridge.GetFrameType(i) == 3))
                        {
                            // Tries each chosen group against each of the frame's group entries,
                            // numbered from 1 to GetFrameGroupNUM.
                            for (int k = 0; k < listBox1.SelectedItems.Count; k++)
                            {
                                SelectGroupIndex = listBox1.SelectedIndices[k];
                                for (int j = 1; j <= StructuralModelAnalysisBridge.GetFrameGroupNUM(i); j++)
                                {
                                    if (StructuralModelAnalysisBridge.GetFrameGroupIN(i, j) == SelectGroupIndex)
                                    {

                                        changed = 1;
                                        StructuralModelAnalysisBridge.SetFrameSelected(i, hala);
                                        // Leaves both the group and entry loops after the first
                                        // match, since one match is enough to set the frame.
                                        goto nex1;
                                    }
                                }
                            }
                        }
                    }
                    nex1:;

                }
                if (Myglobals.NotInVeiwST == 0)
                {
                    // Same membership test as for frames, using the stair's own GroupNUM and
                    // GroupIN arrays.
                    for (int i = 1;i <= Stair.Number;i++)
                    {
                        if (((MainForm)F).StairElement[i].Visible == 0)
                        {
                            for (int k = 0; k < listBox1.SelectedItems.Count; k++)
                            {
                                SelectGroupIndex = listBox1.SelectedIndices[k];
                                for (int j = 1; j <= ((MainForm)F).StairElement[i].GroupNUM; j++)
                                {
                                    if (((MainForm)F).StairElement[i].GroupIN[j] == SelectGroupIndex)
                                    {
                                        changed = 1;
                                        ((MainForm)F).StairElement[i].Selected = hala;
                                        // Jumps past the remaining groups once this stair has been
                                        // set.
                                        goto nex3;
                                    }
                                }
                            }
                        }
                        nex3:;

                    }
                }
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    
                    if (StructuralModelAnalysisBridge.IsShellActiveInPlanView(i, 1e-3))
                    {
                        for (int k = 0; k < listBox1.SelectedItems.Count; k++)
                        {
                            SelectGroupIndex = listBox1.SelectedIndices[k];
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellGroupNUM(i); j++)
                            {
                                if (StructuralModelAnalysisBridge.GetShellGroupIN(i, j) == SelectGroupIndex)
                                {
                                    changed = 1;
                                    StructuralModelAnalysisBridge.SetShellSelected(i, hala);

                                    for (int c = 1; c <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); c++) StructuralModelAnalysisBridge.SetShellSelectedLine(i, c, hala);
                                    // Leaves only the entry loop, so if a later chosen group also
                                    // matches, the same hala is written to the shell and its lines
                                    // again.
                                    break;

                                }
                            }
                        }

                    }

                }
                if (Myglobals.NotInVeiwAW == 0)
                {
                    int[] LineNamberInside = new int[SurfaceArchWall.Number + 1];
                    for (int i = 1; i <= SurfaceArchWall.Number; i++) LineNamberInside[i] = i;
                    // Arch walls use GroupInCount and GroupIn, and a match also sets every wall
                    // surface that InShellArch ties to the arch.
                    for (int i = 1; i <= ShellArch.Number; i++)
                    {

                        if (Core.Model.ShellArchStoreAccess.EnsureShellArch(i).Visible == 0)
                        {
                            for (int k = 0; k < listBox1.SelectedItems.Count; k++) { 
                                SelectGroupIndex = listBox1.SelectedIndices[k];
                                for (int j = 1; j <= Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupInCount; j++) {
                                    if (Core.Model.ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j] == SelectGroupIndex)
                                    { 
                                        changed = 1;
                                        Core.Model.ShellArchStoreAccess.EnsureShellArch(i).Selected = hala;
                                        var scope = LineNamberInside.Where(x => x != 0 && SurfaceArchWall.InShellArch[x] == i).ToArray();
                                        for (int c = 0; c < scope.Length; c++) SurfaceArchWall.Selected[scope[c]] = hala;
                                        // As with shells, only the entry loop ends here; later
                                        // chosen groups may write the same value again.
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // Redraws the 2D, 3D and elevation views in turn, then refills the main form's
            // selected list.
            if (changed == 1)
            {
               
                DROWcls drawc = new DROWcls();
                drawc.Render2d();
                drawc.Render3d();
                drawc.Renderelev();
                ((MainForm)F).FillSellectedList();
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // 1 marks elements as selected.
            selectVoid(1);
            
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // 0 clears the selection on the same set of elements.
            selectVoid(0);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // Only closes the form; selections already made stay on the elements.
            Close();
        }
    }
}
