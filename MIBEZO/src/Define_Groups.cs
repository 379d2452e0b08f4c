/*
 * Shows the model's element groups in a grid and lets the user add, rename, recolour and delete
 * them. When Myglobals.IsGroupAssign is 1, it also assigns the selected frames, stairs, shells and
 * shell arches to the highlighted group. On load it copies group names and colours from
 * GroupsElements, and each element's group membership list, into local staging arrays. In these
 * arrays and in the grid, row i always stands for group i, and row 0 is a fixed group that cannot
 * be renamed, deleted or assigned. Add, delete, rename and colour edits change only the staging
 * copies; OK writes them all back, applies any assignment to the live model and redraws the
 * elevation, 2D and 3D views. The ISLOADED flag is cleared while code fills or renumbers rows, so
 * the cell handlers do not treat those writes as user edits.
 */
#define CODE_ANALYSIS

#pragma warning disable 1591 // Ignore "Missing XML Comment" warning

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MIBEZO;
using MIBEZO.Core;
using MIBEZO.Core.Model;
namespace MIBEZO
{

    /// <summary>
    /// Group tables use index 0 for the fixed base group, while element-side arrays are 1-based and
    /// leave index 0 unused.
    /// </summary>
    public class Define_Groups : System.Windows.Forms.Form
    {

        private GroupBox groupBox1;
        private Button button2;
        private Button button1;
        private Button button3;
        private Button button4;
        private DataGridView dataGridView2;
        private GroupBox groupBox2;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        /// <summary>
        /// Main form instance, cast to MainForm wherever stair elements, temp files, selection or
        /// the selected list are touched.
        /// </summary>
        private Form F = MainForm.TryGetMainForm();
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Row index of the current cell, refreshed by the grid handlers and by OK; because rows
        /// match group numbers it also serves directly as the index into the colour arrays.
        /// </summary>
        public int SelectedRow;
        /// <summary>
        /// Highest group number in use; groups occupy indices 0..groupsN, so the grid holds groupsN
        /// + 1 rows.
        /// </summary>
        int groupsN = 0;
        /// <summary>
        /// Fixed capacity of 100 entries, so only group numbers 0 to 99 fit; an index of 100 throws
        /// IndexOutOfRangeException.
        /// </summary>
        string[] groupsName = new string[100];
        /// <summary>
        /// Red, green and blue parts of each group's colour, indexed like groupsName; the alpha
        /// shown in the grid is always 255.
        /// </summary>
        int[] groupsR = new int[100];
        int[] groupsG = new int[100];
        int[] groupsB = new int[100];
        /// <summary>
        /// Set to 1 when the grid matches the staging arrays and user edits may be processed; set
        /// to 0 while code adds or renumbers rows so CellValueChanged and CellEnter ignore those
        /// changes.
        /// </summary>
        int ISLOADED = 0;
        /// <summary>
        /// The name the current name cell held when it was entered, used to restore it when a
        /// rename is rejected.
        /// </summary>
        string name0 = "";
        /// <summary>
        /// Staging copies of group membership per element type: the NUM array holds how many groups
        /// element i belongs to, and row i of the IN array lists those group numbers in columns
        /// 1..NUM. These one-slot placeholders are replaced in Define_Groups_Load with arrays sized
        /// from the model.
        /// </summary>
        int[] FrameElementsGroupNUM = new int[1];
        int[,] FrameElementsGroupIN = new int[1, 1];
        int[] ShellGroupNUM = new int[1];
        int[,] ShellGroupIN = new int[1, 1];
        int[] ShellArchGroupNUM = new int[1];
        int[,] ShellArchGroupIN = new int[1, 1];
        int[] StairElementsGroupNUM = new int[1];
        int[,] StairElementsGroupIN = new int[1, 1];

        public Define_Groups()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Adds a group to the staging arrays and a row to the grid, with a default name of "Group
        /// " plus the next number and a random colour.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Edit handling is turned off so adding the row is not processed as a rename.
            ISLOADED = 0;
            Random rand = new Random();
            int enableRaisingEvents = groupsN + 1;
            string name = "Group " + enableRaisingEvents.ToString();
        // If the name is already taken, a "1" is appended and the scan restarts from group 1. For
        // example, with "Group 3" taken the name becomes "Group 31", then "Group 311" if that also
        // exists.
        ReName:;
            for (int i = 1; i <= groupsN; i++)
            {
                if (groupsName[i] == name)
                {
                    name = name + 1.ToString();
                    goto ReName;
                }
            }
            // The row carries only the number and name; the colour column is shown purely through
            // its background colour, set below.
            this.dataGridView2.Rows.Add(new object[]
            {
                enableRaisingEvents,
                name
            });
            int alpha = 255;
            Random random = new Random();
            // Picks any member of the KnownColor enumeration and keeps only its red, green and
            // blue components.
            Array values = Enum.GetValues(typeof(KnownColor));
            KnownColor randomColorName = (KnownColor)values.GetValue(random.Next(values.Length));
            Color randomColor = Color.FromKnownColor(randomColorName);
            int r = randomColor.R;
            int g = randomColor.G;
            int b = randomColor.B;
            // After the increment, groupsN equals the new row's index because rows 0..old groupsN
            // already exist, so the colour and name land at matching positions.
            this.groupsN++;
            this.dataGridView2.Rows[groupsN].Cells[2].Style.BackColor = Color.FromArgb(alpha, r, g, b);
            groupsName[groupsN] = name;
            groupsR[groupsN] = r;
            groupsG[groupsN] = g;
            groupsB[groupsN] = b;
            ISLOADED = 1;
        }
        /// <summary>
        /// Sets captions for the mode and language, sizes the staging arrays from the model, fills
        /// the grid from GroupsElements and copies each element's membership into staging.
        /// </summary>
        private void Define_Groups_Load(object sender, EventArgs e)
        {
            // In define mode the assignment options are hidden, and the title keeps the designer
            // text unless language 1 or 2 is set.
            if (Myglobals.IsGroupAssign == 0)
            {
                groupBox2.Visible = false;
                if (Myglobals.TheLanguage == 1)
                {
                    Text = "تعريف مجموعات";
                }
                if (Myglobals.TheLanguage == 2)
                {
                    Text = "Определение групп";
                }
            }
            // In assign mode the title becomes "Groups", localized for language 1 or 2.
            if (Myglobals.IsGroupAssign == 1)
            {
                Text = "Groups";
                if (Myglobals.TheLanguage == 1)
                {
                    Text = "مجموعات";
                }
                if (Myglobals.TheLanguage == 2)
                {
                    Text = "Группы";
                }
            }
            // Languages 1 and 2 replace the designer's English captions; any other value keeps
            // them.
            if (Myglobals.TheLanguage == 1)
            {
                this.groupBox1.Text = "مجموعات";
                this.button1.Text = "إضافة";
                this.button2.Text = "حذف";
                this.groupBox2.Text = "خيارات";
                this.button3.Text = "موافق";
                this.button4.Text = "إلغاء";
                this.radioButton1.Text = "إضافة إلى مجموعة";
                this.radioButton2.Text = "تغيير المجموعة";
                this.radioButton3.Text = "حذف من مجموعة";
            }
            if (Myglobals.TheLanguage == 2)
            {
                this.groupBox1.Text = "Группы";
                this.button1.Text = "Добавить";
                this.button2.Text = "Удалить";
                this.groupBox2.Text = "Параметры";
                this.button3.Text = "ОК";
                this.button4.Text = "Отмена";
                this.radioButton1.Text = "Добавить в группу";
                this.radioButton2.Text = "Изменить группу";
                this.radioButton3.Text = "Удалить из группы";
            }
            // Each array gets one extra row so elements can be indexed from 1. The 20 columns
            // allow up to 19 memberships per element, since column 0 is never used.
            FrameElementsGroupNUM = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1];
            FrameElementsGroupIN = new int[StructuralModelAnalysisBridge.GetFrameCount() + 1, 20];
            StairElementsGroupNUM = new int[Stair.Number + 1];
            StairElementsGroupIN = new int[Stair.Number + 1, 20];
            ShellGroupNUM = new int[StructuralModelAnalysisBridge.GetShellCount() + 1];
            ShellGroupIN = new int[StructuralModelAnalysisBridge.GetShellCount() + 1, 20];
            ShellArchGroupNUM = new int[ShellArch.Number + 1];
            ShellArchGroupIN = new int[ShellArch.Number + 1, 20];
            // Group numbers 0..GroupsElements.Number are copied, so row i of the grid becomes
            // group i.
            this.groupsN = GroupsElements.Number;
            int alpha = 0;
            int r = 0;
            int g = 0;
            int b = 0;
            int opacity = 255;
            for (int i = 0; i <= groupsN; i++)
            {
                this.groupsName[i] = GroupsElements.Name[i];
                this.groupsR[i] = GroupsElements.ColorR[i];
                this.groupsG[i] = GroupsElements.ColorG[i];
                this.groupsB[i] = GroupsElements.ColorB[i];
                // The locals named alpha, r and g here hold the red, green and blue values in that
                // order, so the FromArgb call below builds the opaque colour (255, R, G, B).
                alpha = groupsR[i];
                r = groupsG[i];
                g = groupsB[i];
                opacity = 255;
                this.dataGridView2.Rows.Add(new object[]
                {
                    i,
                    this.groupsName[i]
                });
                // Row i exists at this point because the grid starts empty and rows are added in
                // order.
                this.dataGridView2.Rows[i].Cells[2].Style.BackColor = Color.FromArgb(opacity, alpha, r, g);
            }
            // Membership is read through the analysis bridge for frames and shells, from
            // MainForm.StairElement for stairs and from ShellArchStoreAccess for shell arches.
            // Each count must be at most 19 to fit the staging arrays.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                FrameElementsGroupNUM[i] = StructuralModelAnalysisBridge.GetFrameGroupNUM(i);
                for (int j = 1; j <= FrameElementsGroupNUM[i]; j++)
                {
                    FrameElementsGroupIN[i, j] = StructuralModelAnalysisBridge.GetFrameGroupIN(i, j);
                }
            }
            for (int i = 1; i <= Stair.Number; i++)
            {
                StairElementsGroupNUM[i] = ((MainForm)F).StairElement[i].GroupNUM;
                for (int j = 1; j <= StairElementsGroupNUM[i]; j++)
                {
                    StairElementsGroupIN[i, j] = ((MainForm)F).StairElement[i].GroupIN[j];
                }
            }
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                ShellGroupNUM[i] = StructuralModelAnalysisBridge.GetShellGroupNUM(i);
                for (int j = 1; j <= ShellGroupNUM[i]; j++)
                {
                    ShellGroupIN[i, j] = StructuralModelAnalysisBridge.GetShellGroupIN(i, j);
                }
            }
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                ShellArchGroupNUM[i] = ShellArchStoreAccess.EnsureShellArch(i).GroupInCount;
                for (int j = 1; j <= ShellArchGroupNUM[i]; j++)
                {
                    ShellArchGroupIN[i, j] = ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j];
                }
            }
            // Edit handling starts only after the grid is completely filled.
            ISLOADED = 1;
        }
        /// <summary>
        /// Checks that all selected cells lie in one row; in assign mode OK is disabled otherwise,
        /// since only one target group can be applied. For a single-row selection, it moves the
        /// current cell to the name column and, if the colour column was clicked, lets the user
        /// pick a new colour.
        /// </summary>
        private void dataGridView2_MouseUp(object sender, MouseEventArgs e)
        {
            int before = 0;
            this.button3.Enabled = true;
            int check = 0;
            // The first cell sets the reference row, and any later cell in a different row ends
            // the handler. For example, cells in rows 2 and 2 pass, while cells in rows 2 and 4
            // stop at the second cell.
            foreach (DataGridViewCell cell in this.dataGridView2.SelectedCells)
            {
                check = check + 1;
                int row = cell.RowIndex;
                if (check > 1)
                {
                    if (row != before)
                    {
                        if (Myglobals.IsGroupAssign == 1) this.button3.Enabled = false;
                        return;
                    }
                }
                before = row;
            }
            // The clicked column is read before the current cell is moved to column 1, which would
            // otherwise replace it.
            int column = this.dataGridView2.CurrentCell.ColumnIndex;
            SelectedRow = this.dataGridView2.CurrentCell.RowIndex;
            this.dataGridView2.CurrentCell = this.dataGridView2.Rows[SelectedRow].Cells[1];

            if (column == 2)
            {
                System.Windows.Forms.ColorDialog MyDialog = new System.Windows.Forms.ColorDialog();
                MyDialog.AllowFullOpen = true;
                MyDialog.AnyColor = true;
                MyDialog.SolidColorOnly = false;
                // Cancelling the colour dialog keeps the old colour.
                if (MyDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    int r = MyDialog.Color.R;
                    int g = MyDialog.Color.G;
                    int b = MyDialog.Color.B;
                    int alpha = 255;
                    this.dataGridView2.Rows[SelectedRow].Cells[2].Style.BackColor = System.Drawing.Color.FromArgb(alpha, r, g, b);
                    // SelectedRow is used as the group number, relying on row i matching group i.
                    groupsR[SelectedRow] = r;
                    groupsG[SelectedRow] = g;
                    groupsB[SelectedRow] = b;
                }
            }
        }
        /// <summary>
        /// Writes all staged groups and memberships back to the model in both modes, then, in
        /// assign mode, applies the chosen operation to the selected elements.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // Only entries 0..groupsN are copied; slots past the new count are left untouched, so
            // a deleted group is dropped by lowering Number.
            GroupsElements.Number = groupsN;
            for (int i = 0; i <= groupsN; i++)
            {
                GroupsElements.Name[i] = groupsName[i];
                GroupsElements.ColorR[i] = groupsR[i];
                GroupsElements.ColorG[i] = groupsG[i];
                GroupsElements.ColorB[i] = groupsB[i];

            }
            // Frames and shells are written through the bridge and committed one element at a
            // time; stairs and shell arches are written straight into their objects with no commit
            // call.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
            {
                StructuralModelAnalysisBridge.SetFrameGroupNUM(i, FrameElementsGroupNUM[i]);
                for (int j = 1; j <= FrameElementsGroupNUM[i]; j++)
                {
                    StructuralModelAnalysisBridge.SetFrameGroupIN(i, j, FrameElementsGroupIN[i, j]);
                }
                StructuralModelMutationService.CommitFrame(i);
            }
            for (int i = 1; i <= Stair.Number; i++)
            {
                ((MainForm)F).StairElement[i].GroupNUM = StairElementsGroupNUM[i];
                for (int j = 1; j <= StairElementsGroupNUM[i]; j++)
                {
                    ((MainForm)F).StairElement[i].GroupIN[j] = StairElementsGroupIN[i, j];
                }
            }
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                StructuralModelAnalysisBridge.SetShellGroupNUM(i, ShellGroupNUM[i]);
                for (int j = 1; j <= ShellGroupNUM[i]; j++)
                {
                    StructuralModelAnalysisBridge.SetShellGroupIN(i, j, ShellGroupIN[i, j]);
                }
                StructuralModelMutationService.CommitShell(i);
            }
            for (int i = 1; i <= ShellArch.Number; i++)
            {
                ShellArchStoreAccess.EnsureShellArch(i).GroupInCount = ShellArchGroupNUM[i];
                for (int j = 1; j <= ShellArchGroupNUM[i]; j++)
                {
                    ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j] = ShellArchGroupIN[i, j];
                }
            }
            // In define mode the edits set the file-changed flag and MakeTempFiles(true) is
            // called.
            if (Myglobals.IsGroupAssign == 0)
            {
                Myglobals.TheFileIsChanged = 1; ((MainForm)F).MakeTempFiles(true);
            }
            // In assign mode the current row gives the target group, and every selected element of
            // each type is updated directly in the model after the staged write above.
            if (Myglobals.IsGroupAssign == 1)
            {
                SelectedRow = this.dataGridView2.CurrentCell.RowIndex;
                // Column 0 holds the group number as an int, as written by Load, Add and DEL, so
                // the cast succeeds.
                int groupNUMB = (int)this.dataGridView2.Rows[SelectedRow].Cells[0].Value;
                // Group 0 cannot be a target. Returning here skips the redraw and leaves the form
                // open, although the staged data has already been written.
                if (groupNUMB == 0) return;
                // xx becomes 1 as soon as any selected element is found, which decides whether the
                // file is flagged and the selection refreshed.
                int xx = 0;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameSelected(i) == 1)
                    {
                        xx = 1;
                        // The three radio buttons share groupBox2, so only one branch runs. Add:
                        // if the element already lists the group, it jumps to Cont1 with nothing
                        // changed and no commit; otherwise the group is appended. For example,
                        // [2,5] plus 7 gives a count of 3 and slot 3 = 7.
                        if (radioButton1.Checked == true)
                        {
                            int memberCount = StructuralModelAnalysisBridge.GetFrameGroupNUM(i);
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (StructuralModelAnalysisBridge.GetFrameGroupIN(i, j) == groupNUMB) goto Cont1;
                            }
                            memberCount++;
                            StructuralModelAnalysisBridge.SetFrameGroupNUM(i, memberCount);
                            StructuralModelAnalysisBridge.SetFrameGroupIN(i, memberCount, groupNUMB);
                        }
                        // Replace: the element keeps only the target group.
                        if (radioButton2.Checked == true)
                        {
                            StructuralModelAnalysisBridge.SetFrameGroupNUM(i, 1);
                            StructuralModelAnalysisBridge.SetFrameGroupIN(i, 1, groupNUMB);
                        }
                        // Delete: the first matching entry is removed by shifting later entries
                        // left and lowering the count. For example, [2,5,7] minus 5 sets slot 2 to
                        // 7 and the count to 2, giving [2,7]. Elements not in the group fall
                        // through to the commit below unchanged.
                        if (radioButton3.Checked == true)
                        {
                            int memberCount = StructuralModelAnalysisBridge.GetFrameGroupNUM(i);
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (StructuralModelAnalysisBridge.GetFrameGroupIN(i, j) == groupNUMB)
                                {
                                    for (int k = j; k < memberCount; k++)
                                    {
                                        StructuralModelAnalysisBridge.SetFrameGroupIN(i, k, StructuralModelAnalysisBridge.GetFrameGroupIN(i, k + 1));
                                    }
                                    StructuralModelAnalysisBridge.SetFrameGroupNUM(i, memberCount - 1);
                                    StructuralModelMutationService.CommitFrame(i);
                                    goto Cont1;
                                }
                            }
                        }
                        StructuralModelMutationService.CommitFrame(i);
                    }
                Cont1:;
                }
                // Stairs follow the same three rules on MainForm.StairElement, without any commit
                // call.
                for (int i = 1; i <= Stair.Number; i++)
                {
                    if (((MainForm)F).StairElement[i].Selected == 1)
                    {
                        xx = 1;
                        if (radioButton1.Checked == true)
                        {
                            for (int j = 1; j <= ((MainForm)F).StairElement[i].GroupNUM; j++)
                            {
                                if (((MainForm)F).StairElement[i].GroupIN[j] == groupNUMB) goto Cont2;
                            }
                            ((MainForm)F).StairElement[i].GroupNUM++;
                            ((MainForm)F).StairElement[i].GroupIN[((MainForm)F).StairElement[i].GroupNUM] = groupNUMB;
                        }
                        if (radioButton2.Checked == true)
                        {
                            ((MainForm)F).StairElement[i].GroupNUM = 1;
                            ((MainForm)F).StairElement[i].GroupIN[1] = groupNUMB;
                        }
                        if (radioButton3.Checked == true)
                        {
                            for (int j = 1; j <= ((MainForm)F).StairElement[i].GroupNUM; j++)
                            {
                                if (((MainForm)F).StairElement[i].GroupIN[j] == groupNUMB)
                                {
                                    for (int k = j; k < ((MainForm)F).StairElement[i].GroupNUM; k++)
                                    {
                                        ((MainForm)F).StairElement[i].GroupIN[k] = ((MainForm)F).StairElement[i].GroupIN[k + 1];
                                    }
                                    ((MainForm)F).StairElement[i].GroupNUM--;
                                    goto Cont2;
                                }
                            }
                        }
                    }
                Cont2:;
                }
                // Shells repeat the frame logic through the bridge, committing with CommitShell.
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelected(i) == 1)
                    {
                        xx = 1;
                        if (radioButton1.Checked == true)
                        {
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellGroupNUM(i); j++)
                            {
                                if (StructuralModelAnalysisBridge.GetShellGroupIN(i, j) == groupNUMB) goto Cont3;
                            }
                            int memberCount = StructuralModelAnalysisBridge.GetShellGroupNUM(i) + 1;
                            StructuralModelAnalysisBridge.SetShellGroupNUM(i, memberCount);
                            StructuralModelAnalysisBridge.SetShellGroupIN(i, memberCount, groupNUMB);
                        }
                        if (radioButton2.Checked == true)
                        {
                            StructuralModelAnalysisBridge.SetShellGroupNUM(i, 1);
                            StructuralModelAnalysisBridge.SetShellGroupIN(i, 1, groupNUMB);
                        }
                        if (radioButton3.Checked == true)
                        {
                            for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellGroupNUM(i); j++)
                            {
                                if (StructuralModelAnalysisBridge.GetShellGroupIN(i, j) == groupNUMB)
                                {
                                    int memberCount = StructuralModelAnalysisBridge.GetShellGroupNUM(i);
                                    for (int k = j; k < memberCount; k++)
                                    {
                                        StructuralModelAnalysisBridge.SetShellGroupIN(i, k, StructuralModelAnalysisBridge.GetShellGroupIN(i, k + 1));
                                    }
                                    StructuralModelAnalysisBridge.SetShellGroupNUM(i, memberCount - 1);
                                    StructuralModelMutationService.CommitShell(i);
                                    goto Cont3;
                                }
                            }
                        }
                        StructuralModelMutationService.CommitShell(i);
                    }
                Cont3:;
                }
                // Shell arches repeat the three rules on the object returned by
                // EnsureShellArch(i), again without a commit call.
                for (int i = 1; i <= ShellArch.Number; i++)
                {
                    if (ShellArchStoreAccess.EnsureShellArch(i).Selected == 1)
                    {
                        xx = 1;
                        if (radioButton1.Checked == true)
                        {
                            for (int j = 1; j <= ShellArchStoreAccess.EnsureShellArch(i).GroupInCount; j++)
                            {
                                if (ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j] == groupNUMB) goto Cont4;
                            }
                            ShellArchStoreAccess.EnsureShellArch(i).GroupInCount += 1;
                            ShellArchStoreAccess.EnsureShellArch(i).GroupIn[ShellArchStoreAccess.EnsureShellArch(i).GroupInCount] = groupNUMB;
                        }
                        if (radioButton2.Checked == true)
                        {
                            ShellArchStoreAccess.EnsureShellArch(i).GroupInCount = 1;
                            ShellArchStoreAccess.EnsureShellArch(i).GroupIn[1] = groupNUMB;
                        }
                        if (radioButton3.Checked == true)
                        {
                            for (int j = 1; j <= ShellArchStoreAccess.EnsureShellArch(i).GroupInCount; j++)
                            {
                                if (ShellArchStoreAccess.EnsureShellArch(i).GroupIn[j] == groupNUMB)
                                {
                                    for (int k = j; k < ShellArchStoreAccess.EnsureShellArch(i).GroupInCount; k++)
                                    {
                                        ShellArchStoreAccess.EnsureShellArch(i).GroupIn[k] = ShellArchStoreAccess.EnsureShellArch(i).GroupIn[k + 1];
                                    }
                                    ShellArchStoreAccess.EnsureShellArch(i).GroupInCount -= 1;
                                    goto Cont4;
                                }
                            }
                        }
                    }
                Cont4:;
                }
                // Only when some element was selected: the file is flagged, MakeTempFiles(true) is
                // called, SellectStructur(0) runs and the selected list is refilled.
                if (xx == 1)
                {
                    Myglobals.TheFileIsChanged = 1; ((MainForm)F).MakeTempFiles(true);
                    ((MainForm)F).SellectStructur(0);
                    ((MainForm)F).FillSellectedList();
                }
            }
            // All three views are redrawn in both modes so new colours and memberships show, then
            // the dialog closes.
            DROWcls Draw = new DROWcls();
            Draw.Renderelev();
            Draw.Render2d();
            Draw.Render3d();
            this.Close();
        }
        /// <summary>
        /// Closes without writing the staging arrays, so every edit made since Load is discarded.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void button2_Click(object sender, EventArgs e)
        {
            DEL();
        }
        /// <summary>
        /// For each selected cell, removes its group from every staged membership list, lowers
        /// higher group numbers by one, shifts the group arrays, renumbers the grid and removes the
        /// row, keeping row i equal to group i. Row 0 is never removed because of the groupNUMB
        /// &gt; 0 check.
        /// </summary>
        private void DEL()
        {
            foreach (DataGridViewCell cell in this.dataGridView2.SelectedCells)
            {
                int n = this.dataGridView2.RowCount;
                if (n > 0)
                {
                    int groupNUMB = (int)this.dataGridView2.Rows[cell.RowIndex].Cells[0].Value;
                    if (groupNUMB > 0)
                    {
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetFrameCount(); i++)
                        {
                            // Compaction happens in one pass: xx counts removed entries, and each
                            // kept entry moves xx slots left. For example, [1,3,4] with group 3
                            // deleted keeps 1 in slot 1, skips 3 (xx = 1), turns 4 into 3 and
                            // moves it to slot 2, and the count becomes 2, giving [1,3].
                            int memberCount = FrameElementsGroupNUM[i];
                            int xx = 0;
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (FrameElementsGroupIN[i, j] == groupNUMB) { xx++; continue; }
                                // Every membership number above the deleted group is lowered by
                                // one, matching the renumbered rows. Elements that held the
                                // deleted group lose that entry and one from their count.
                                if (FrameElementsGroupIN[i, j] > groupNUMB) FrameElementsGroupIN[i, j] = FrameElementsGroupIN[i, j] - 1;
                                FrameElementsGroupIN[i, j - xx] = FrameElementsGroupIN[i, j];
                            }
                            FrameElementsGroupNUM[i] -= xx;
                        }
                        // Stairs, shells and shell arches use the same compaction on their own
                        // staging arrays.
                        for (int i = 1; i <= Stair.Number; i++)
                        {
                            int memberCount = StairElementsGroupNUM[i];
                            int xx = 0;
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (StairElementsGroupIN[i, j] == groupNUMB) { xx++; continue; }
                                if (StairElementsGroupIN[i, j] > groupNUMB) StairElementsGroupIN[i, j] = StairElementsGroupIN[i, j] - 1;
                                StairElementsGroupIN[i, j - xx] = StairElementsGroupIN[i, j];
                            }
                            StairElementsGroupNUM[i] -= xx;
                        }
                        for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                        {
                            int memberCount = ShellGroupNUM[i];
                            int xx = 0;
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (ShellGroupIN[i, j] == groupNUMB) { xx++; continue; }
                                if (ShellGroupIN[i, j] > groupNUMB) ShellGroupIN[i, j] = ShellGroupIN[i, j] - 1;
                                ShellGroupIN[i, j - xx] = ShellGroupIN[i, j];
                            }
                            ShellGroupNUM[i] -= xx;
                        }
                        for (int i = 1; i <= ShellArch.Number; i++)
                        {
                            int memberCount = ShellArchGroupNUM[i];
                            int xx = 0;
                            for (int j = 1; j <= memberCount; j++)
                            {
                                if (ShellArchGroupIN[i, j] == groupNUMB) { xx++; continue; }
                                if (ShellArchGroupIN[i, j] > groupNUMB) ShellArchGroupIN[i, j] = ShellArchGroupIN[i, j] - 1;
                                ShellArchGroupIN[i, j - xx] = ShellArchGroupIN[i, j];
                            }
                            ShellArchGroupNUM[i] -= xx;
                        }

                        // Names and colours above the deleted group move down one place, so index
                        // i still matches the renumbered row i.
                        for (int i = groupNUMB; i < n; i++)
                        {
                            groupsName[i] = groupsName[i + 1];
                            groupsR[i] = groupsR[i + 1];
                            groupsG[i] = groupsG[i + 1];
                            groupsB[i] = groupsB[i + 1];
                        }
                        // Edit handling is off while the number column is rewritten and the row is
                        // removed.
                        ISLOADED = 0;
                        // Every row whose number is above the deleted group is lowered by one, so
                        // after removal the numbers run 0..groupsN without gaps.
                        for (int i = 0; i < n; i++)
                        {
                            int value = (int)this.dataGridView2.Rows[i].Cells[0].Value;
                            if (value > groupNUMB)
                            {
                                this.dataGridView2.Rows[i].Cells[0].Value = value - 1;
                            }
                        }
                        this.dataGridView2.Rows.RemoveAt(cell.RowIndex);
                        this.groupsN--;
                        ISLOADED = 1;
                    }
                }
            }
        }
        /// <summary>
        /// Applies a user rename once loading is done. A name already held by another group is
        /// rejected with a message and the name saved on CellEnter is put back; otherwise the new
        /// name is stored at the group's index. Group 0's name is not checked, because the loop
        /// starts at 1.
        /// </summary>
        private void dataGridView2_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (ISLOADED == 1)
            {
                int cColumn = this.dataGridView2.CurrentCell.ColumnIndex;
                SelectedRow = this.dataGridView2.CurrentCell.RowIndex;
                if (cColumn == 1)
                {
                    int groupNUMB = (int)this.dataGridView2.Rows[SelectedRow].Cells[0].Value;
                    string newName = this.dataGridView2.Rows[SelectedRow].Cells[1].Value.ToString();
                    for (int i = 1; i <= groupsN; i++)
                    {
                        if (groupsName[i] == newName & (i != groupNUMB))
                        {
                            string text_message = "The name is duplicated";
                            string caption = "AMS";
                            MessageBox.Show(text_message, caption);
                            this.dataGridView2.Rows[SelectedRow].Cells[1].Value = name0;
                            return;
                        }
                    }
                    groupsName[groupNUMB] = newName;
                }
            }

        }
        /// <summary>
        /// Remembers the name before editing, and makes the name column read-only while the current
        /// row is group 0.
        /// </summary>
        private void dataGridView2_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (ISLOADED == 1)
            {
                int cColumn = this.dataGridView2.CurrentCell.ColumnIndex;
                SelectedRow = this.dataGridView2.CurrentCell.RowIndex;
                if (cColumn == 1)
                {
                    int groupNUMB = (int)this.dataGridView2.Rows[SelectedRow].Cells[0].Value;
                    // The read-only flag applies to the whole column; CellLeave clears it when the
                    // cell is left.
                    if (groupNUMB == 0) this.dataGridView2.Columns[e.ColumnIndex].ReadOnly = true;
                    this.name0 = this.dataGridView2.Rows[SelectedRow].Cells[1].Value.ToString();
                }
            }
        }
        /// <summary>
        /// Clears the read-only flag set by CellEnter so names in other rows stay editable.
        /// </summary>
        private void dataGridView2_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            this.dataGridView2.Columns[e.ColumnIndex].ReadOnly = false;
        }
        /// <summary>
        /// Repeats the single-row check from MouseUp after keyboard selection changes. OK is
        /// re-enabled first, so returning to a single row restores it.
        /// </summary>
        private void dataGridView2_KeyUp(object sender, KeyEventArgs e)
        {
            int before = 0;
            this.button3.Enabled = true;
            int check = 0;
            foreach (DataGridViewCell cell in this.dataGridView2.SelectedCells)
            {
                check = check + 1;
                int row = cell.RowIndex;
                if (check > 1)
                {
                    if (row != before)
                    {
                        if (Myglobals.IsGroupAssign == 1) this.button3.Enabled = false;
                        return;
                    }
                }
                before = row;
            }
        }

#pragma warning restore 1591
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridView2 = new System.Windows.Forms.DataGridView();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dataGridView2);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(354, 253);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Groups";
            // 
            // dataGridView2
            // 
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.AllowUserToDeleteRows = false;
            this.dataGridView2.AllowUserToResizeRows = false;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            this.dataGridView2.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView2.BackgroundColor = System.Drawing.Color.White;
            this.dataGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column3,
            this.Column1,
            this.Column2});
            this.dataGridView2.Location = new System.Drawing.Point(6, 19);
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.RowHeadersVisible = false;
            this.dataGridView2.Size = new System.Drawing.Size(261, 218);
            this.dataGridView2.TabIndex = 126;
            this.dataGridView2.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView2_CellEnter);
            this.dataGridView2.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView2_CellLeave);
            this.dataGridView2.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView2_CellValueChanged);
            this.dataGridView2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dataGridView2_KeyUp);
            this.dataGridView2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGridView2_MouseUp);
            // 
            // Column3
            // 
            this.Column3.HeaderText = "N";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Width = 35;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Group Name";
            this.Column1.Name = "Column1";
            this.Column1.Width = 150;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Color";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column2.Width = 50;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(273, 95);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Delete";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(273, 66);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Add";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(112, 385);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 2;
            this.button3.Text = "Ok";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(193, 385);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 3;
            this.button4.Text = "Cancel";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButton3);
            this.groupBox2.Controls.Add(this.radioButton2);
            this.groupBox2.Controls.Add(this.radioButton1);
            this.groupBox2.Location = new System.Drawing.Point(12, 271);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(354, 105);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Options";
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new System.Drawing.Point(6, 73);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(113, 17);
            this.radioButton3.TabIndex = 2;
            this.radioButton3.TabStop = true;
            this.radioButton3.Text = "Delete from Group";
            this.radioButton3.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Checked = true;
            this.radioButton2.Location = new System.Drawing.Point(6, 46);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(95, 17);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Replace Group";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(89, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Add to Group";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // Define_Groups
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(378, 419);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "Define_Groups";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Define Groups";
            this.Load += new System.EventHandler(this.Define_Groups_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }

}
