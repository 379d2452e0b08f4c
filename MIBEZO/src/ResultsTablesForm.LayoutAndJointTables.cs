/*
 * Lays out the table window (a table-name list over a read-only grid) and fills the grid with
 * three joint and story tables read from StructuralModelAnalysisBridge: joint masses, joint
 * displacements per load case direction, and story centres of mass. Each table method first resets
 * the shared grid MSFlex1 by setting its column count, turning sorting off, clearing the rows and
 * setting widths and headers, and then adds rows. Joints and stories are numbered from 1.
 * JointStoryName matches a joint to a story by comparing the joint's Z with each story level,
 * within 0.001.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public partial class ResultsTablesForm : Form
    {
        /// <summary>
        /// The table name on top ("Table name" label and its list of the selected tables) and the
        /// result grid filling the rest of the window.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new Label();
            this.comboBox2 = new ComboBox();
            this.MSFlex1 = new DataGridView();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.MSFlex1)).BeginInit();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "Table Name";
            //
            // comboBox2
            //
            this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox2.Location = new Point(100, 11);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new Size(320, 21);
            this.comboBox2.SelectedIndexChanged += new EventHandler(this.comboBox2_SelectedIndexChanged);
            //
            // MSFlex1
            //
            this.MSFlex1.AllowUserToAddRows = false;
            this.MSFlex1.AllowUserToDeleteRows = false;
            this.MSFlex1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.MSFlex1.BackgroundColor = SystemColors.Window;
            this.MSFlex1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.MSFlex1.Columns.AddRange(new DataGridViewColumn[] {
                this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2, this.dataGridViewTextBoxColumn3,
                this.dataGridViewTextBoxColumn4, this.dataGridViewTextBoxColumn5, this.Column1, this.Column2 });
            this.MSFlex1.Location = new Point(12, 42);
            this.MSFlex1.Name = "MSFlex1";
            this.MSFlex1.ReadOnly = true;
            this.MSFlex1.Size = new Size(860, 507);
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.Column1.Name = "Column1";
            this.Column2.Name = "Column2";
            //
            // ResultsTablesForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(884, 561);
            this.Controls.Add(this.MSFlex1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label1);
            this.Name = "ResultsTablesForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tables";
            this.Load += new EventHandler(this.ModalResultsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.MSFlex1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent; it is disposed only on an explicit
            // Dispose, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Mass of every joint: one row per joint with its total translational (kg) and rotational
        /// (ton-m2) mass, and a closing row with the sums.
        /// </summary>
        private void Joint_Masses()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            // The designer defines seven columns; setting ColumnCount to 8 adds one, giving Story,
            // Node and the six mass components.
            MSFlex1.ColumnCount = 8;
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "UX (kg)";
            MSFlex1.Columns[3].HeaderText = "UY (kg)";
            MSFlex1.Columns[4].HeaderText = "UZ (kg)";
            MSFlex1.Columns[5].HeaderText = "RX (ton-m2)";
            MSFlex1.Columns[6].HeaderText = "RY (ton-m2)";
            MSFlex1.Columns[7].HeaderText = "RZ (ton-m2)";

            // The sums add the unrounded masses and are rounded once, so three joints of 0.0004
            // each show 0 on their own rows but 0.001 in the Sum row.
            double[] sum = new double[6];
            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int ii = 1; ii <= n; ii++)
            {
                object[] row = new object[8];
                row[0] = JointStoryName(ii);
                row[1] = ii;
                for (int d = 0; d < 6; d++)
                {
                    double m = StructuralModelAnalysisBridge.GetMassNodeR(ii, d);
                    sum[d] += m;
                    row[2 + d] = Math.Round(m, 3);
                }
                MSFlex1.Rows.Add(row);
            }
            // The Node cell of the Sum row stays null, so it shows empty.
            object[] total = new object[8];
            total[0] = "Sum";
            for (int d = 0; d < 6; d++) total[2 + d] = Math.Round(sum[d], 3);
            MSFlex1.Rows.Add(total);
        }

        /// <summary>
        /// Displacements of every joint for each static or spectrum case (one row per case
        /// direction, in the result slot order of the other tables): translations in mm and
        /// rotations in rad.
        /// </summary>
        private void Joint_Displacements()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Node";
            MSFlex1.Columns[2].HeaderText = "Load Case";
            MSFlex1.Columns[3].HeaderText = DisplayUnits.Head("UX", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[4].HeaderText = DisplayUnits.Head("UY", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[5].HeaderText = DisplayUnits.Head("UZ", DisplayQty.TransDispl, "mm");
            MSFlex1.Columns[6].HeaderText = "RX (rad)";
            MSFlex1.Columns[7].HeaderText = "RY (rad)";
            MSFlex1.Columns[8].HeaderText = "RZ (rad)";

            // When the flag is 1, results are loaded once and the flag is cleared, so later calls
            // skip the load.
            if (Myglobals.ItIsModalResaults == 1)
            {
                AnalysisModel.LoadResaults();
                Myglobals.ItIsModalResaults = 0;
            }
            double[,,] u = Globals.UDispAllPattern;
            // With no displacement array, the grid keeps its headers and has no rows.
            if (u == null) return;

            int n = StructuralModelAnalysisBridge.GetJointCount();
            for (int ii = 1; ii <= n; ii++)
            {
                for (int j = 1; j <= LoadsCase.Number; j++)
                {
                    // Load cases of Type 1 get no rows.
                    if (LoadsStoreAccess.EnsureLoadCase(j).Type == 1) continue;
                    // index1 is incremented before use, so direction k reads slot
                    // LoadsCaseorder[j] - 2 + k. For example, order 5 with two directions reads
                    // slots 4 and 5.
                    int index1 = LoadsCaseorder[j] - 2;
                    for (int k = 1; k <= LoadsCaseDir[j]; k++)
                    {
                        index1 = index1 + 1;
                        // Slots outside the array, or joints beyond its third dimension, are
                        // skipped rather than throwing.
                        if (index1 < 0 || index1 >= u.GetLength(1) || ii - 1 >= u.GetLength(2)) continue;
                        // The "-k" suffix is added only when the case has more than one direction,
                        // giving names such as "Name-1" and "Name-2".
                        string sss = LoadsCaseDir[j] > 1 ? "-" + k.ToString() : "";
                        // Translations are multiplied by 1000 to match the mm default of the
                        // header and rounded by DisplayUnits to 3 places. Each rotation column is
                        // filled only when the array has that component; otherwise it shows 0.
                        MSFlex1.Rows.Add(JointStoryName(ii), ii,
                            LoadsStoreAccess.EnsureLoadCase(j).Name + sss,
                            DisplayUnits.RoundLegacy(DisplayQty.TransDispl, u[0, index1, ii - 1] * 1000, 3),
                            DisplayUnits.RoundLegacy(DisplayQty.TransDispl, u[1, index1, ii - 1] * 1000, 3),
                            DisplayUnits.RoundLegacy(DisplayQty.TransDispl, u[2, index1, ii - 1] * 1000, 3),
                            u.GetLength(0) > 3 ? Math.Round(u[3, index1, ii - 1], 6) : 0,
                            u.GetLength(0) > 4 ? Math.Round(u[4, index1, ii - 1], 6) : 0,
                            u.GetLength(0) > 5 ? Math.Round(u[5, index1, ii - 1], 6) : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Centre of mass of every story: the mass-weighted mean position of the joints on the
        /// story level (its own mass), and of all joints on and above it (cumulative), from the
        /// total joint masses in X and Y.
        /// </summary>
        private void Centers_of_Mass_and_Rigidity()
        {
            MSFlex1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            MSFlex1.ColumnCount = 9;
            foreach (DataGridViewColumn col in MSFlex1.Columns)
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            MSFlex1.Rows.Clear();
            for (int i = 0; i < MSFlex1.ColumnCount; i++)
                MSFlex1.Columns[i].Width = 90;

            MSFlex1.Columns[0].HeaderText = "Story";
            MSFlex1.Columns[1].HeaderText = "Mass X (kg)";
            MSFlex1.Columns[2].HeaderText = "Mass Y (kg)";
            MSFlex1.Columns[3].HeaderText = "XCM (m)";
            MSFlex1.Columns[4].HeaderText = "YCM (m)";
            MSFlex1.Columns[5].HeaderText = "Cumulative X (kg)";
            MSFlex1.Columns[6].HeaderText = "Cumulative Y (kg)";
            MSFlex1.Columns[7].HeaderText = "XCCM (m)";
            MSFlex1.Columns[8].HeaderText = "YCCM (m)";

            int n = StructuralModelAnalysisBridge.GetJointCount();
            // These totals carry over from story to story, so each row's cumulative values include
            // every story above it.
            double cmx = 0, cmy = 0, cmxX = 0, cmyY = 0;
            // From the top story down, so the cumulative values gather the stories above.
            for (int s = StructuralModelAnalysisBridge.GetStoryNumbers(); s >= 1; s--)
            {
                double level = StructuralModelAnalysisBridge.GetStoryLevel(s);
                double mx = 0, my = 0, mxX = 0, myY = 0;
                for (int ii = 1; ii <= n; ii++)
                {
                    // Only joints whose Z is within 0.001 of this story's level count toward it.
                    if (Math.Abs(StructuralModelAnalysisBridge.GetZ(ii) - level) > 0.001) continue;
                    // Mass component 0 weights X and component 1 weights Y, each on its own, so
                    // XCM and YCM can rest on different masses.
                    double m0 = StructuralModelAnalysisBridge.GetMassNodeR(ii, 0);
                    double m1 = StructuralModelAnalysisBridge.GetMassNodeR(ii, 1);
                    mx += m0; my += m1;
                    mxX += m0 * StructuralModelAnalysisBridge.GetX(ii);
                    myY += m1 * StructuralModelAnalysisBridge.GetY(ii);
                }
                cmx += mx; cmy += my; cmxX += mxX; cmyY += myY;
                // Each centre is sum(m*x)/sum(m); for example, masses 2 at x=0 and 6 at x=4 give
                // 24/8 = 3. A zero mass gives an empty cell instead of a division by zero.
                MSFlex1.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(s),
                    Math.Round(mx, 3), Math.Round(my, 3),
                    mx > 0 ? Math.Round(mxX / mx, 4) : "",
                    my > 0 ? Math.Round(myY / my, 4) : "",
                    Math.Round(cmx, 3), Math.Round(cmy, 3),
                    cmx > 0 ? Math.Round(cmxX / cmx, 4) : "",
                    cmy > 0 ? Math.Round(cmyY / cmy, 4) : "");
            }
        }

        /// <summary>Name of the story whose level the joint lies on (within 1 mm), or empty.</summary>
        private static string JointStoryName(int joint)
        {
            double z = StructuralModelAnalysisBridge.GetZ(joint);
            // The search runs from the top story down to 0, so unlike the centre-of-mass table it
            // also matches story 0. When two levels fall within tolerance of each other, the
            // higher story wins.
            for (int s = StructuralModelAnalysisBridge.GetStoryNumbers(); s >= 0; s--)
            {
                if (Math.Abs(z - StructuralModelAnalysisBridge.GetStoryLevel(s)) <= 0.001)
                    return StructuralModelAnalysisBridge.GetStoryName(s);
            }
            // A joint that lies on no story level shows an empty Story cell.
            return "";
        }
    }
}
