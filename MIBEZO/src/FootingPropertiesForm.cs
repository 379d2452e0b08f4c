using System;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Classes;

namespace MIBEZO
{
    public class FootingPropertiesForm : Form
    {
        private int[] ShellSection;

        private Button button10;

        private Button button9;

        private Button button8;

        private Button button7;

        private Label label1;

        private TextBox PropertyNameTxt;

        private Button button4;

        private Button button5;

        private Button button3;

        private Button button2;

        public ListBox listBox1;

        private System.ComponentModel.IContainer components = null;

        public FootingPropertiesForm()
        {
            InitializeComponent();
        }

        private void button7_Click(object sender, EventArgs e)
        {
            Myglobals.EditOrNew = 1;
            Footing.Selected = 0;
            FootingPropertiesDataForm FootingPropertiesDataForm = new FootingPropertiesDataForm();
            FootingPropertiesDataForm.ShowDialog();
        }

        private void button8_Click(object sender, EventArgs e)
        {
            int selectedFooting = (Footing.Selected = listBox1.SelectedIndex + 1);
            Myglobals.EditOrNew = 3;
            FootingPropertiesDataForm FootingPropertiesDataForm = new FootingPropertiesDataForm();
            FootingPropertiesDataForm.ShowDialog();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            int selectedFooting = (Footing.Selected = listBox1.SelectedIndex + 1);
            Myglobals.EditOrNew = 2;
            FootingPropertiesDataForm FootingPropertiesDataForm = new FootingPropertiesDataForm();
            FootingPropertiesDataForm.ShowDialog();
        }

        /// <summary>Selects row and opens section properties (1-based index).</summary>
        public void SelectAndShowProperties(int oneBasedIndex)
        {
            if (listBox1.Items.Count < 1) return;
            int i = oneBasedIndex;
            if (i < 1) i = 1;
            if (i > listBox1.Items.Count) i = listBox1.Items.Count;
            listBox1.SetSelected(i - 1, true);
            Footing.Selected = i;
            Myglobals.EditOrNew = 2;
            using (FootingPropertiesDataForm dlg = new FootingPropertiesDataForm())
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>Delete selected section if allowed. Returns false if not possible (single section or fail).</summary>
        public bool TryDeleteSection(int oneBasedIndex)
        {
            if (listBox1.Items.Count < 2) return false; // keep at least one
            int i = oneBasedIndex;
            if (i < 1) i = 1;
            if (i > listBox1.Items.Count) i = listBox1.Items.Count;
            listBox1.SetSelected(i - 1, true);
            int previous = Footing.Numberd;
            button3_Click(this, EventArgs.Empty);
            if (Footing.Numberd < previous)
            {
                button5_Click(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            if (Footing.Numberd > 1)
            {
                int deletedFooting = listBox1.SelectedIndex + 1;
                for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
                {
                    if (ShellSection[i] == deletedFooting && StructuralModelAnalysisBridge.GetShellType(i) == 4)
                    {
                        return;
                    }
                }
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetShellCount(); k++)
                {
                    if (ShellSection[k] > deletedFooting && StructuralModelAnalysisBridge.GetShellType(k) == 4)
                    {
                        ShellSection[k]--;
                    }
                }
                Footing.Numberd--;
                for (int footingSlot = deletedFooting; footingSlot <= Footing.Numberd; footingSlot++)
                {
                    var dest = FootingStoreAccess.EnsureFooting(footingSlot);
                    if (FootingStoreAccess.TryGetFooting(footingSlot + 1, out var nextF) && nextF != null)
                        dest.CopyDraftFrom(nextF);
                }
                Footing.Selected = listBox1.SelectedIndex;
                listBox1.Items.RemoveAt(listBox1.SelectedIndex);
                if (Footing.Selected < listBox1.Items.Count)
                {
                    listBox1.SetSelected(Footing.Selected, value: true);
                }
                if (Footing.Selected == listBox1.Items.Count)
                {
                    listBox1.SetSelected(Footing.Selected - 1, value: true);
                }
            }
        }

        private void button5_Click(object sender, EventArgs e)
        {
            Footing.Number = Footing.Numberd;
            for (int footingNo = 1; footingNo <= Footing.Number; footingNo++)
            {
                var f = FootingStoreAccess.EnsureFooting(footingNo);
                f.CopyDraftToLive();
            }
            if (Myglobals.PropertyGridchoice == 3)
            {
                Footing.SelectedToDraw = 1;
            }
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                StructuralModelAnalysisBridge.SetShellSection(i, ShellSection[i]);
                StructuralModelMutationService.CommitShell(i);
            }
            Myglobals.TheFileIsChanged = 1;
            try
            {
                MainForm mainForm = MainForm.TryGetMainForm();
                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.MakeTempFiles(false);
            }
            catch { /* ignore */ }
            AmsDraw.MakeAllSurfaceShells();
            DROWcls drOWcls = new DROWcls();
            drOWcls.Render2d();
            drOWcls.Renderelev();
            drOWcls.Render3d();
            AnalysisModel.PointSpringStiffnesse();
            Close();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button10_Click(object sender, EventArgs e)
        {
            try
            {
                string path = Convert.ToString(Directory.GetParent(Myglobals.theApplicationData + "/Property Libraries/MyFootings/"));
                StreamWriter streamWriter = new StreamWriter(path);
                streamWriter.WriteLine(Footing.Numberd);
                for (int footingNo = 1; footingNo <= Footing.Numberd; footingNo++)
                {
                    if (!FootingStoreAccess.TryGetFooting(footingNo, out var f) || f == null)
                        continue;
                    streamWriter.WriteLine(f.Draft.Name);
                    streamWriter.WriteLine(f.Draft.MaterialIndex);
                    streamWriter.WriteLine(f.Draft.Material2Index);
                    streamWriter.WriteLine(f.Draft.SoilIndex);
                    streamWriter.WriteLine(f.Draft.BaseLevel);
                    streamWriter.WriteLine(f.Draft.BaseLevelType);
                    streamWriter.WriteLine(f.Draft.MType);
                    streamWriter.WriteLine(f.Draft.ProType);
                    streamWriter.WriteLine(f.Draft.Length);
                    streamWriter.WriteLine(f.Draft.Width);
                    streamWriter.WriteLine(f.Draft.Thickness);
                    streamWriter.WriteLine(f.Draft.Modifiers.F11);
                    streamWriter.WriteLine(f.Draft.Modifiers.F22);
                    streamWriter.WriteLine(f.Draft.Modifiers.F12);
                    streamWriter.WriteLine(f.Draft.Modifiers.M11);
                    streamWriter.WriteLine(f.Draft.Modifiers.M22);
                    streamWriter.WriteLine(f.Draft.Modifiers.M12);
                    streamWriter.WriteLine(f.Draft.Modifiers.V13);
                    streamWriter.WriteLine(f.Draft.Modifiers.V23);
                    streamWriter.WriteLine(f.Draft.Modifiers.Mass);
                    streamWriter.WriteLine(f.Draft.Modifiers.Weight);
                }
                streamWriter.Close();
            }
            catch
            {
                UiLang.ShowError();
            }
        }

        private void FootingPropertiesForm_Load(object sender, EventArgs e)
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "خصائص الأساس";
                button5.Text = "إدخال";
                button4.Text = "إلغاء";
                button7.Text = "إضافة خاصية جديدة";
                button8.Text = "إضافة نسخة من الخاصية";
                button2.Text = "تعديل/إظهار الخاصية";
                button3.Text = "حذف الخاصية";
                button10.Text = "حفظ كإفتراضي";
            }
            if (Myglobals.TheLanguage == 2)
            {
                Text = "Свойства";
                button5.Text = "Войти";
                button4.Text = "Отмена";
                button7.Text = "добавить новое свойство";
                button8.Text = "Добавить копию";
                button2.Text = "Изменить/Показать Свойство";
                button3.Text = "Удалить свойства";
                button10.Text = "Сделать умолчанию";
            }
            ShellSection = new int[StructuralModelAnalysisBridge.GetShellCount() + 1];
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                ShellSection[i] = StructuralModelAnalysisBridge.GetShellSection(i);
            }
            if (Myglobals.IfAnalysis == 1)
            {
                button5.Enabled = false;
            }
            if (Myglobals.IfAnalysis == 1)
            {
                button7.Enabled = false;
            }
            if (Myglobals.IfAnalysis == 1)
            {
                button8.Enabled = false;
            }
            if (Myglobals.IfAnalysis == 1)
            {
                button3.Enabled = false;
            }
            Footing.Numberd = Footing.Number;
            for (int footingNo = 1; footingNo <= Footing.Number; footingNo++)
            {
                if (FootingStoreAccess.TryGetFooting(footingNo, out var f) && f != null)
                {
                    f.CopyLiveToDraft();
                    listBox1.Items.Add(f.Name);
                }
            }
            if (Footing.Numberd != 0) listBox1.SetSelected(0, value: true);
            Footing.Selected = 1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            button10 = new System.Windows.Forms.Button();
            button9 = new System.Windows.Forms.Button();
            button8 = new System.Windows.Forms.Button();
            button7 = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            PropertyNameTxt = new System.Windows.Forms.TextBox();
            button4 = new System.Windows.Forms.Button();
            button5 = new System.Windows.Forms.Button();
            button3 = new System.Windows.Forms.Button();
            button2 = new System.Windows.Forms.Button();
            listBox1 = new System.Windows.Forms.ListBox();
            SuspendLayout();
            button10.Location = new System.Drawing.Point(223, 201);
            button10.Name = "button10";
            button10.Size = new System.Drawing.Size(168, 23);
            button10.TabIndex = 181;
            button10.Text = "Make as Defaults";
            button10.UseVisualStyleBackColor = true;
            button10.Click += new System.EventHandler(button10_Click);
            button9.Location = new System.Drawing.Point(223, 230);
            button9.Name = "button9";
            button9.Size = new System.Drawing.Size(168, 23);
            button9.TabIndex = 180;
            button9.Text = "Save to File";
            button9.UseVisualStyleBackColor = true;
            button9.Visible = false;
            button8.Location = new System.Drawing.Point(223, 80);
            button8.Name = "button8";
            button8.Size = new System.Drawing.Size(168, 23);
            button8.TabIndex = 179;
            button8.Text = "Add Copy of Property";
            button8.UseVisualStyleBackColor = true;
            button8.Click += new System.EventHandler(button8_Click);
            button7.Location = new System.Drawing.Point(223, 51);
            button7.Name = "button7";
            button7.Size = new System.Drawing.Size(168, 23);
            button7.TabIndex = 178;
            button7.Text = "Add New Property";
            button7.UseVisualStyleBackColor = true;
            button7.Click += new System.EventHandler(button7_Click);
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(10, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(94, 13);
            label1.TabIndex = 177;
            label1.Text = "Find This Property";
            label1.Visible = false;
            PropertyNameTxt.Location = new System.Drawing.Point(10, 27);
            PropertyNameTxt.Name = "PropertyNameTxt";
            PropertyNameTxt.Size = new System.Drawing.Size(166, 20);
            PropertyNameTxt.TabIndex = 176;
            PropertyNameTxt.Visible = false;
            button4.Location = new System.Drawing.Point(118, 295);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(72, 23);
            button4.TabIndex = 175;
            button4.Text = "Cancel";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new System.EventHandler(button4_Click);
            button5.Location = new System.Drawing.Point(22, 295);
            button5.Name = "button5";
            button5.Size = new System.Drawing.Size(72, 23);
            button5.TabIndex = 174;
            button5.Text = "Ok";
            button5.UseVisualStyleBackColor = true;
            button5.Click += new System.EventHandler(button5_Click);
            button3.Location = new System.Drawing.Point(223, 156);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(168, 23);
            button3.TabIndex = 173;
            button3.Text = "Delete Property";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new System.EventHandler(button3_Click);
            button2.Location = new System.Drawing.Point(223, 109);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(168, 23);
            button2.TabIndex = 172;
            button2.Text = "Modify/Show Property";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(button2_Click);
            listBox1.FormattingEnabled = true;
            listBox1.Location = new System.Drawing.Point(10, 53);
            listBox1.Name = "listBox1";
            listBox1.Size = new System.Drawing.Size(166, 199);
            listBox1.TabIndex = 171;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(400, 331);
            Controls.Add(button10);
            Controls.Add(button9);
            Controls.Add(button8);
            Controls.Add(button7);
            Controls.Add(label1);
            Controls.Add(PropertyNameTxt);
            Controls.Add(button4);
            Controls.Add(button5);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(listBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "FootingPropertiesForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Footing Properties";
            Load += new System.EventHandler(FootingPropertiesForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
