/*
 * A dialog for one load pattern's user-entered seismic story loads. On Load it fills one grid row
 * per story from the selected pattern's DraftUserLoads arrays, and the eccentricity box from
 * DraftAsce.Ecc[1]. OK writes every row back into the same arrays. Both handlers walk stories 1 to
 * GetStoryNumbers and map them to rows in reverse. So the story count must be the same when Load
 * and OK run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.SeismicSP14;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Edits the per-story custom seismic loads of the load case in Loads.Selected; values are read
    /// on Load and written back only by OK.
    /// </summary>
    public class UserSeismicLoadForm : Form
    {
        /// <summary>
        /// The story count, read again in OK so rows and stories are matched against the current
        /// count.
        /// </summary>
        private int thenumber;
        private Button button6;
        private Button button5;
        private GroupBox groupBox1;
        private DataGridView dataGridView1;
        private CheckBox checkBox1;
        private Label label5;
        private TextBox textBox3;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewComboBoxColumn Column2;
        private DataGridViewTextBoxColumn FX;
        private DataGridViewTextBoxColumn FY;
        private DataGridViewTextBoxColumn Mz;
        private DataGridViewTextBoxColumn XOrdinate;
        private DataGridViewTextBoxColumn YOrdinate;
        private Label label1;
        private System.ComponentModel.IContainer components = null;

        public UserSeismicLoadForm()
        {
            InitializeComponent();
        }

        private void UserSeismicLoadForm_Load(object sender, EventArgs e)
        {
            this.thenumber = StructuralModelAnalysisBridge.GetStoryNumbers();
            for (int i = 1; i <= this.thenumber; i++)
            {
                // Rows run top story first: with 5 stories, row 0 holds story 5 and row 4 holds
                // story 1. The story arrays are indexed from 1.
                int number = (StructuralModelAnalysisBridge.GetStoryNumbers() - i) + 1;
                // FSDiaph stores a diaphragm index into Diaphragms.Name, not a name; OK writes 0
                // for a story with no matching diaphragm.
                string str = Diaphragms.Name[LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSDiaph[number]];
                // The cell order follows the column order: story name, an empty diaphragm
                // placeholder filled in below, then FX, FY, Mz, and the hidden FSNx and FSNy
                // columns.
                this.dataGridView1.Rows.Add(new object[] { StructuralModelAnalysisBridge.GetStoryName(number), "", LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSX[number], LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSY[number], LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSMz[number], LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSNx[number], LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSNy[number] });
                // Rows[i - 1] is the row just added, since the grid starts empty and the user
                // cannot add rows.
                DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell) this.dataGridView1.Rows[i - 1].Cells[1];
                // Each cell gets its own item list, indices 1 through Diaphragms.Number.
                for (int k = 1; k <= Diaphragms.Number; k++)
                {
                    cell.Items.Add(Diaphragms.Name[k]);
                }
                // The value is set only after the items are added, so the combo cell can find it
                // in its list.
                cell.Value = str;
            }
            this.textBox3.Text = LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftAsce.Ecc[1].ToString();
            // Only 0 and 1 are mapped; any other value leaves the checkbox at its designer default
            // (checked). The box is disabled, so the user cannot change it.
            if (LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.Applied == 0)
            {
                this.checkBox1.Checked = false;
            }
            if (LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.Applied == 1)
            {
                this.checkBox1.Checked = true;
            }

            // Attached after the grid and text box hold the stored values.
            Sp14UserLoadsHook.Attach(this, dataGridView1, textBox3);

            // 1 selects Arabic and 2 Russian; any other value keeps the English designer text. The
            // FX, FY and Mz headers keep their designer text in every language.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "أحمال زلزالية مخصصة";
                this.button5.Text = "موافق";
                this.button6.Text = "إلغاء";
                this.groupBox1.Text = "الأحمال";
                this.checkBox1.Text = "تطبيق الحمل عند مركز كتلة الديابفرام";
                this.label5.Text = "نسبة الانحراف الإضافية (لجميع الديابفراميات)";
                this.label1.Text = "ملاحظة: إذا لم يُسند الديابفرام إلى الطابق، فلن تُؤخذ الأحمال الجانبية بعين الاعتبار أثناء التحليل.";
                this.Column1.HeaderText = "الطابق";
                this.Column2.HeaderText = "الديابفرام";
                this.XOrdinate.HeaderText = "إحداثي X";
                this.YOrdinate.HeaderText = "إحداثي Y";
            }
            if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Пользовательские сейсмические нагрузки";
                this.button5.Text = "ОК";
                this.button6.Text = "Отмена";
                this.groupBox1.Text = "Нагрузки";
                this.checkBox1.Text = "Применить нагрузку в центре масс диафрагмы";
                this.label5.Text = "Доп. коэффициент эксцентриситета (для всех диафрагм)";
                this.label1.Text = "Примечание: если диафрагма не назначена этажу, боковые нагрузки не учитываются при анализе.";
                this.Column1.HeaderText = "Этаж";
                this.Column2.HeaderText = "Диафрагма";
                this.XOrdinate.HeaderText = "Координата X";
                this.YOrdinate.HeaderText = "Координата Y";
            }
        }

        /// <summary>
        /// Closes without writing anything back.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            // A modal form closed with no DialogResult set reports Cancel to ShowDialog.
            base.Close();
        }

        private void button4_Click(object sender, EventArgs e)
        {
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void button3_Click(object sender, EventArgs e)
        {
        }

        private void button5_Click(object sender, EventArgs e)
        {
            this.thenumber = StructuralModelAnalysisBridge.GetStoryNumbers();
            for (int i = 1; i <= this.thenumber; i++)
            {
                // Same row-to-story mapping as in Load.
                int number = (this.thenumber - i) + 1;
                // An empty combo cell has a null value, which Convert.ToString turns into an empty
                // string. That string matches no name, so the story stores diaphragm 0.
                string str = Convert.ToString(this.dataGridView1.Rows[i - 1].Cells[1].Value);
                // Stays 0 when the cell is empty or matches no diaphragm name.
                int num3 = 0;
                // Names are scanned from 1, so with duplicate diaphragm names the first index
                // wins.
                for (int j = 1; j <= Diaphragms.Number; j++)
                {
                    if (str == Diaphragms.Name[j])
                    {
                        num3 = j;
                        break;
                    }
                }
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSDiaph[number] = num3;
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSX[number] = Convert.ToDouble(this.dataGridView1.Rows[i - 1].Cells[2].Value);
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSY[number] = Convert.ToDouble(this.dataGridView1.Rows[i - 1].Cells[3].Value);
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSMz[number] = Convert.ToDouble(this.dataGridView1.Rows[i - 1].Cells[4].Value);
                // The X and Y ordinate columns are hidden but still round-trip FSNx and FSNy.
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSNx[number] = Convert.ToDouble(this.dataGridView1.Rows[i - 1].Cells[5].Value);
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.FSNy[number] = Convert.ToDouble(this.dataGridView1.Rows[i - 1].Cells[6].Value);
            }
            LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftAsce.Ecc[1] = Convert.ToDouble(this.textBox3.Text);
            // Set to 1 on every OK, whatever its prior value.
            LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftAsce.Dir[0] = 1;
            // The check box is disabled, so it still shows what Load set. Example: a stored
            // Applied of 2 leaves it at its checked default, and OK then writes 1.
            if (!this.checkBox1.Checked)
            {
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.Applied = 0;
            }
            if (this.checkBox1.Checked)
            {
                LoadsStoreAccess.EnsureLoadPattern(Loads.Selected).DraftUserLoads.Applied = 1;
            }
            // Tells the caller that the draft values were written.
            this.DialogResult = DialogResult.OK;
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never creates a container, so components stays null and only the
            // base disposal runs.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The column order here (story, diaphragm, FX, FY, Mz, X, Y) is the
        /// cell index order that Load and OK use. Enabled = false keeps the check box read-only.
        /// </summary>
        private void InitializeComponent()
        {
            button6 = new Button();
            button5 = new Button();
            groupBox1 = new GroupBox();
            dataGridView1 = new DataGridView();
            checkBox1 = new CheckBox();
            label5 = new Label();
            textBox3 = new TextBox();
            Column1 = new DataGridViewTextBoxColumn();
            Column2 = new DataGridViewComboBoxColumn();
            FX = new DataGridViewTextBoxColumn();
            FY = new DataGridViewTextBoxColumn();
            Mz = new DataGridViewTextBoxColumn();
            XOrdinate = new DataGridViewTextBoxColumn();
            YOrdinate = new DataGridViewTextBoxColumn();
            label1 = new Label();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            // 
            // button6
            // 
            button6.Location = new Point(498, 600);
            button6.Margin = new Padding(3, 4, 3, 4);
            button6.Name = "button6";
            button6.Size = new Size(87, 28);
            button6.TabIndex = 24;
            button6.Text = "Cancel";
            button6.UseVisualStyleBackColor = true;
            button6.Click += button6_Click;
            // 
            // button5
            // 
            button5.Location = new Point(239, 600);
            button5.Margin = new Padding(3, 4, 3, 4);
            button5.Name = "button5";
            button5.Size = new Size(87, 28);
            button5.TabIndex = 23;
            button5.Text = "Ok";
            button5.UseVisualStyleBackColor = true;
            button5.Click += button5_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(dataGridView1);
            groupBox1.Location = new Point(28, 48);
            groupBox1.Margin = new Padding(3, 4, 3, 4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(3, 4, 3, 4);
            groupBox1.Size = new Size(833, 504);
            groupBox1.TabIndex = 141;
            groupBox1.TabStop = false;
            groupBox1.Text = "Loads";
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToResizeColumns = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.ColumnHeadersHeight = 30;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { Column1, Column2, FX, FY, Mz, XOrdinate, YOrdinate });
            dataGridView1.GridColor = Color.LightGray;
            dataGridView1.Location = new Point(17, 25);
            dataGridView1.Margin = new Padding(3, 4, 3, 4);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.Size = new Size(793, 460);
            dataGridView1.TabIndex = 2;
            dataGridView1.CellContentClick += dataGridView1_CellContentClick;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Checked = true;
            checkBox1.CheckState = CheckState.Checked;
            checkBox1.Enabled = false;
            checkBox1.Location = new Point(28, 16);
            checkBox1.Margin = new Padding(3, 2, 3, 2);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(279, 21);
            checkBox1.TabIndex = 144;
            checkBox1.Text = "Apply Load at Diaphragm Center of Mass";
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(407, 20);
            label5.Name = "label5";
            label5.Size = new Size(302, 17);
            label5.TabIndex = 143;
            label5.Text = "Additional Eccentricity Ratio (For all Diaphragms)";
            // 
            // textBox3
            // 
            textBox3.Location = new Point(745, 16);
            textBox3.Margin = new Padding(3, 4, 3, 4);
            textBox3.Name = "textBox3";
            textBox3.Size = new Size(116, 24);
            textBox3.TabIndex = 142;
            textBox3.Text = "0.05";
            // 
            // Column1
            // 
            Column1.HeaderText = "Story";
            Column1.Name = "Column1";
            Column1.Resizable = DataGridViewTriState.True;
            Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Column2
            // 
            Column2.HeaderText = "Diaphragm";
            Column2.Name = "Column2";
            Column2.Resizable = DataGridViewTriState.True;
            // 
            // FX
            // 
            FX.HeaderText = "FX";
            FX.Name = "FX";
            // 
            // FY
            // 
            FY.HeaderText = "FY";
            FY.Name = "FY";
            // 
            // Mz
            // 
            Mz.HeaderText = "Mz";
            Mz.Name = "Mz";
            // 
            // XOrdinate
            // 
            XOrdinate.HeaderText = "X Ordinate";
            XOrdinate.Name = "XOrdinate";
            XOrdinate.Visible = false;
            // 
            // YOrdinate
            // 
            YOrdinate.HeaderText = "Y Ordinate";
            YOrdinate.Name = "YOrdinate";
            YOrdinate.Visible = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(24, 566);
            label1.Name = "label1";
            label1.Size = new Size(674, 17);
            label1.TabIndex = 145;
            label1.Text = "Note: If the diaphragm is not assigned to the story, the lateral loads will not be considered during the analysis.";
            // 
            // UserSeismicLoadForm
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(917, 641);
            Controls.Add(label1);
            Controls.Add(checkBox1);
            Controls.Add(label5);
            Controls.Add(textBox3);
            Controls.Add(groupBox1);
            Controls.Add(button6);
            Controls.Add(button5);
            MaximizeBox = false;
            Name = "UserSeismicLoadForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "User Seismic Loads";
            Load += UserSeismicLoadForm_Load;
            groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
