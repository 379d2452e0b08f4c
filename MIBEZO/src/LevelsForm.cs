/*
 * A dialog grid with ID, Z and a visibility checkbox, one row per reference level. LevelsForm_Load
 * fills it from indices 1..LevelNumbersTemp of the Myglobals level arrays. Add, Delete and Sort
 * change only the grid. The OK handler checks that every Z is a number and that no two are equal,
 * sorts by Z, then writes the rows back. Every sort of the Z column goes through SortCompare and
 * ParseZ, so it orders by number and not by text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Edits the 1-based Myglobals.Level*Temp arrays. Only OK writes them back, and Cancel leaves
    /// them untouched.
    /// </summary>
    public class LevelsForm : Form
    {
        private Button button2;
        private Button button1;
        private Button button3;
        private Button button4;
        /// <summary>
        /// Handlers address cells by position: 0 is the ID text, 1 is Z and 2 is the visibility
        /// checkbox, so reordering the columns would break them.
        /// </summary>
        private DataGridView MSFlexGridZ;
        private Button button5;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewCheckBoxColumn Column3;

        private IContainer components = null;

        public LevelsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both checks run before anything is written, so a rejected grid leaves the arrays
        /// untouched and the form open for correction.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int nrows = MSFlexGridZ.RowCount;

            for (int i = 0; i < nrows; i++)
            {
                // Only the Z column must be filled in, with a number. An empty ID is stored as an empty string.
                double z;
                if (MSFlexGridZ.Rows[i].Cells[1].Value == null || !double.TryParse(Convert.ToString(MSFlexGridZ.Rows[i].Cells[1].Value), out z))
                {
                    MessageBox.Show(UiLang.EmptyValues);
                    return;
                }
            }

            // Each row is compared with every later row, and the handler stops at the first equal
            // pair found.
            for (int row1 = 0; row1 < nrows; row1++)
            {
                for (int row2 = row1 + 1; row2 < nrows; row2++)
                {
                    // Duplicates are exact double matches, so 3 and 3.0 clash but 3 and 3.0001 do
                    // not.
                    if (Convert.ToDouble(MSFlexGridZ.Rows[row1].Cells[1].Value) == Convert.ToDouble(MSFlexGridZ.Rows[row2].Cells[1].Value))
                    {
                        MessageBox.Show(UiLang.DuplicateValues);
                        return;
                    }
                }
            }

            // With no rows the count becomes 0 and the arrays are left as they were.
            Myglobals.LevelNumbersTemp = nrows;

            if (Myglobals.LevelNumbersTemp > 0)
            {
                // Sorting first makes the stored levels ascending by Z, so index 1 is the lowest
                // level.
                MSFlexGridZ.Sort(MSFlexGridZ.Columns[1], ListSortDirection.Ascending);

                // Row j goes to index j+1, so each array needs at least LevelNumbersTemp+1 slots;
                // index 0 is never written here.
                for (int j = 0; j < Myglobals.LevelNumbersTemp; j++)
                {
                    // The first loop has already parsed every Z, so this conversion sees only
                    // numeric text or the doubles added by code.
                    Myglobals.LevelLevelTemp[j + 1] = Convert.ToDouble(MSFlexGridZ.Rows[j].Cells[1].Value);

                    if (MSFlexGridZ.Rows[j].Cells[0].Value != null)
                    {
                        Myglobals.LevelIDTemp[j + 1] = Convert.ToString(MSFlexGridZ.Rows[j].Cells[0].Value);
                    }
                    else
                    {
                        Myglobals.LevelIDTemp[j + 1] = "";
                    }

                    // A null visibility cell counts as visible and is written back as checked.
                    if (MSFlexGridZ.Rows[j].Cells[2].Value == null)
                        MSFlexGridZ.Rows[j].Cells[2].Value = true;

                    // Checked is stored as 0 and unchecked as 1. LevelsForm_Load reads it back the
                    // same way. Column3's FalseValue is "", which never matches "True".
                    if (MSFlexGridZ.Rows[j].Cells[2].Value.ToString() == "True")
                    {
                        Myglobals.LevelVisibleTemp[j + 1] = 0;
                    }
                    else
                    {
                        Myglobals.LevelVisibleTemp[j + 1] = 1;
                    }
                }
            }

            // Acceptance is recorded only in the Temp arrays written above, because no
            // DialogResult is set.
            Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            string z1 = "";
            double z2 = 0;

            // A new row starts at Z = 0 and visible. Two unedited new rows are rejected as
            // duplicates on OK.
            MSFlexGridZ.Rows.Add(new Object[] { z1, z2, true });
        }

        /// <summary>
        /// The RowCount check keeps CurrentCell from being read on an empty grid. Deleting removes
        /// the row holding the current cell, not a selected block of rows.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (MSFlexGridZ.RowCount > 0)
            {
                int ROWVAL = MSFlexGridZ.CurrentCell.RowIndex;
                MSFlexGridZ.Rows.RemoveAt(ROWVAL);
            }
        }

        /// <summary>
        /// Language 1 or 2 replaces the English designer texts, and any other value keeps them. The
        /// ID header is never translated.
        /// </summary>
        private void LevelsForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "مستويات مرجعية";

                button3.Text = "إضافة";
                button4.Text = "حذف";
                button5.Text = "ترتيب";
                button1.Text = "موافق";
                button2.Text = "إلغاء";

                MSFlexGridZ.Columns[1].HeaderText = "Z الإحداثي";
                MSFlexGridZ.Columns[2].HeaderText = "ظاهر";
            }

            if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Опорные плоскости / Базовые плоскости";

                button3.Text = "Добавить";
                button4.Text = "Удалить";
                button5.Text = "Сортировать";
                button1.Text = "ОК";
                button2.Text = "Отмена";

                MSFlexGridZ.Columns[1].HeaderText = " Координата Z";
                MSFlexGridZ.Columns[2].HeaderText = "Видимый ";
            }

            // Rows are added in stored order. A stored visibility of 0 gives a checked box and any
            // other value, not just 1, gives an unchecked one.
            for (int i = 0; i < Myglobals.LevelNumbersTemp; i++)
            {
                string z1 = Myglobals.LevelIDTemp[i + 1];
                double z2 = Myglobals.LevelLevelTemp[i + 1];
                int z6 = Myglobals.LevelVisibleTemp[i + 1];

                if (z6 == 0)
                {
                    MSFlexGridZ.Rows.Add(new Object[] { z1, z2, true });
                }
                else
                {
                    MSFlexGridZ.Rows.Add(new Object[] { z1, z2, false });
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sorting here only reorders the grid. Nothing is stored until OK.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            MSFlexGridZ.Sort(MSFlexGridZ.Columns[1], ListSortDirection.Ascending);
        }

        private void MSFlexGridZ_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index == 1)
            {
                // Z cells are compared as numbers, parsed with the current culture, so 10 sorts
                // after 9. Cells that are not numbers sort first. Other columns keep the default
                // comparison.
                e.SortResult = ParseZ(e.CellValue1).CompareTo(ParseZ(e.CellValue2));
                // Handled makes the grid use SortResult instead of its own comparison.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Text that does not parse becomes NaN. double.CompareTo ranks NaN below every number,
        /// which is why such cells sort first; for example, "abc", 2 and 10 sort as "abc", 2, 10.
        /// </summary>
        private static double ParseZ(object value)
        {
            double z;
            return double.TryParse(Convert.ToString(value), out z) ? z : double.NaN;
        }

        /// <summary>
        /// components is never assigned in this class, so in practice only the base disposal does
        /// any work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every handler. AllowUserToAddRows is false, so the grid
        /// has no blank new-row line and RowCount counts only real levels, which the OK handler
        /// relies on. The ID and Z columns are NotSortable, so clicking their headers does not
        /// sort, but the Sort calls in code still sort and raise SortCompare.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.MSFlexGridZ = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.button5 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.MSFlexGridZ)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(219, 220);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(97, 220);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(298, 19);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 8;
            this.button3.Text = "Add";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(298, 48);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 9;
            this.button4.Text = "Delete";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // MSFlexGridZ
            // 
            this.MSFlexGridZ.AllowUserToAddRows = false;
            this.MSFlexGridZ.AllowUserToResizeColumns = false;
            this.MSFlexGridZ.AllowUserToResizeRows = false;
            this.MSFlexGridZ.BackgroundColor = System.Drawing.Color.White;
            this.MSFlexGridZ.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.MSFlexGridZ.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.MSFlexGridZ.Location = new System.Drawing.Point(12, 12);
            this.MSFlexGridZ.Name = "MSFlexGridZ";
            this.MSFlexGridZ.RowHeadersVisible = false;
            this.MSFlexGridZ.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.MSFlexGridZ.Size = new System.Drawing.Size(280, 176);
            this.MSFlexGridZ.TabIndex = 10;
            this.MSFlexGridZ.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.MSFlexGridZ_SortCompare);
            // 
            // Column1
            // 
            this.Column1.HeaderText = "ID";
            this.Column1.Name = "Column1";
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column1.Width = 75;
            // 
            // Column2
            // 
            dataGridViewCellStyle3.NullValue = null;
            this.Column2.DefaultCellStyle = dataGridViewCellStyle3;
            this.Column2.HeaderText = "Z Ordinate";
            this.Column2.Name = "Column2";
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Column3
            // 
            this.Column3.FalseValue = "";
            this.Column3.HeaderText = "Visible";
            this.Column3.IndeterminateValue = "";
            this.Column3.Name = "Column3";
            this.Column3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Column3.Width = 75;
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(296, 165);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(75, 23);
            this.button5.TabIndex = 11;
            this.button5.Text = "Sort";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // LevelsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(383, 255);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.MSFlexGridZ);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "LevelsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reference Planes";
            this.Load += new System.EventHandler(this.LevelsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.MSFlexGridZ)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
