/*
 * A dialog that turns the auto edge constraint flag on or off for shells in the model, filtered by
 * shell type: type 2 goes with the Walls box, types 1 and 4 with the Floors box. At construction
 * it reads the current selection through StructuralModelAnalysisBridge to prefill the options.
 * doit then walks every shell index, writes the flag and commits each matching shell through
 * StructuralModelMutationService. It then marks the file changed, refreshes the main form and
 * redraws the views. UpdateWallFloorEnable ties the state of the Walls/Floors boxes to the chosen
 * radio option.
 */
using ETABSv1;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Management;
using System.Windows.Forms;
using Tao.OpenGl;
using MIBEZO.Core.Model;


namespace MIBEZO
{
    public class AutoEdgeConstraintsForm : Form
    {
        /// <summary>
        /// May be null; doit checks it before refreshing the main form.
        /// </summary>
        private readonly MainForm _main;
        private Button button3;
        private Button button1;
        private GroupBox groupBox1;
        private CheckBox checkBox3;
        private CheckBox checkBox2;
        private CheckBox checkBox1;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private Button button2;
        private IContainer components = null;

        public AutoEdgeConstraintsForm()
        {
            InitializeComponent();
            _main = MainForm.TryGetMainForm();
            // Handlers are attached before the prefill, so any radio change PrefillFromSelection
            // makes also re-runs UpdateWallFloorEnable.
            radioButton1.CheckedChanged += new EventHandler(radioOption_CheckedChanged);
            radioButton2.CheckedChanged += new EventHandler(radioOption_CheckedChanged);
            // These guards keep one radio option and at least one type box set, whatever the
            // designer defaults are.
            if (!radioButton2.Checked && !radioButton1.Checked)
                radioButton2.Checked = true;
            if (!checkBox1.Checked && !checkBox2.Checked)
            {
                checkBox1.Checked = true;
                checkBox2.Checked = true;
            }
            UpdateWallFloorEnable();
            PrefillFromSelection();
        }

        private void radioOption_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWallFloorEnable();
        }

        /// <summary>
        /// The Walls/Floors filter only matters when creating constraints, so the boxes are
        /// disabled otherwise. Switching back to create with both unchecked re-checks both, so the
        /// filter is never empty.
        /// </summary>
        private void UpdateWallFloorEnable()
        {
            bool createConstraints = radioButton2.Checked;
            checkBox1.Enabled = createConstraints;
            checkBox2.Enabled = createConstraints;
            if (createConstraints && !checkBox1.Checked && !checkBox2.Checked)
            {
                checkBox1.Checked = true;
                checkBox2.Checked = true;
            }
        }

        /// <summary>
        /// Scans shells that are selected and whose visibility value is 0. Example: two selected
        /// walls, one with constraints and one without, check Walls, uncheck Floors and leave the
        /// radio option as it was, because the state is mixed.
        /// </summary>
        private void PrefillFromSelection()
        {
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            bool anyWithConstraints = false;
            bool anyWithoutConstraints = false;
            bool anyWall = false;
            bool anyFloor = false;
            int selectedCount = 0;
            for (int shell = 1; shell <= shellCount; shell++)
            {
                if (StructuralModelAnalysisBridge.GetShellSelected(shell) != 1)
                    continue;
                // Same selection filter that doit uses, so the prefill matches what Apply would
                // touch.
                if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0)
                    continue;
                selectedCount++;
                int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                if (shellType == 2)
                    anyWall = true;
                else if (IsFloorType(shellType))
                    anyFloor = true;
                if (StructuralModelAnalysisBridge.GetShellAutoEdgeConstraints(shell) != 0)
                    anyWithConstraints = true;
                else
                    anyWithoutConstraints = true;
            }
            // With nothing selected, the designer defaults stay, including Apply to Full Structure
            // checked.
            if (selectedCount == 0)
                return;
            // A selection exists, so the default narrows to selection-only.
            checkBox3.Checked = false;
            // If the selection holds only other shell types, the type boxes keep their current
            // state.
            if (anyWall | anyFloor)
            {
                checkBox1.Checked = anyWall;
                checkBox2.Checked = anyFloor;
            }
            // The radio is only changed when all selected shells agree. A mixed selection leaves
            // it as it is.
            if (anyWithConstraints && !anyWithoutConstraints)
                radioButton2.Checked = true;
            else if (anyWithoutConstraints && !anyWithConstraints)
                radioButton1.Checked = true;
            UpdateWallFloorEnable();
        }

        /// <summary>
        /// Type 1 or 4 counts as a floor. Type 2 is handled as a wall by the callers, and any other
        /// type is neither.
        /// </summary>
        private static bool IsFloorType(int typ)
        {
            return typ == 1 || typ == 4;
        }

        private void AutoEdgeConstraintsForm_Load(object sender, EventArgs e)
        {
            // Language 1 gets Arabic labels and 2 gets Russian. Any other value keeps the English
            // designer text.
            if (Myglobals.TheLanguage == 1)
            {
                this.Text = "إسناد سطح - قيود الحواف التلقائية";
                groupBox1.Text = "اختر الخيارات";
                radioButton1.Text = "عدم إنشاء قيود الحواف";
                radioButton2.Text = "إنشاء قيود الحواف حول";
                checkBox1.Text = "جدران";
                checkBox2.Text = "بلاطات";
                checkBox3.Text = "تطبيق على كامل المنشأ (وليس فقط المختارة)";
                button1.Text = "موافق";
                button2.Text = "إغلاق";
                button3.Text = "تطبيق";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Назначение оболочки - Автоматические граничные связи";
                groupBox1.Text = "Выберите параметры";
                radioButton1.Text = "НЕ создавать ограничения рёбер";
                radioButton2.Text = "Создать ограничения рёбер вокруг";
                checkBox1.Text = "Стены";
                checkBox2.Text = "Плиты";
                checkBox3.Text = "Применить ко всей конструкции (не только к выбранным)";
                button1.Text = "ОК";
                button2.Text = "Закрыть";
                button3.Text = "Применить";
            }
            UpdateWallFloorEnable();
        }

        private void doit()
        {
            // 1 writes the constraint flag on, 0 clears it.
            int constraintValue = radioButton2.Checked ? 1 : 0;
            bool fullStructure = checkBox3.Checked;
            bool includeWalls = checkBox1.Checked;
            bool includeFloors = checkBox2.Checked;
            // Clearing applies to walls and floors alike, ignoring the (disabled) type boxes.
            if (constraintValue == 0)
            {
                includeWalls = true;
                includeFloors = true;
            }
            else if (!includeWalls && !includeFloors)
            {
                string prompt = Myglobals.TheLanguage == 1 ? "اختر جدران و/أو بلاطات."
                    : Myglobals.TheLanguage == 2 ? "Выберите стены и/или плиты."
                    : "Select Walls and/or Floors.";
                MessageBox.Show(this, prompt, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            int shellCount = StructuralModelAnalysisBridge.GetShellCount();
            int changedCount = 0;
            // Shell indices are 1-based and run up to GetShellCount inclusive.
            for (int shell = 1; shell <= shellCount; shell++)
            {
                // Full-structure mode skips both the selection and the visibility filter.
                if (!fullStructure)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelected(shell) != 1)
                        continue;
                    if (StructuralModelAnalysisBridge.GetShellVisible(shell) != 0)
                        continue;
                }
                int shellType = StructuralModelAnalysisBridge.GetShellType(shell);
                bool matches = (includeWalls && shellType == 2) || (includeFloors && IsFloorType(shellType));
                if (!matches)
                    continue;
                // Each shell is committed right after its flag is set, not in one batch at the
                // end.
                StructuralModelAnalysisBridge.SetShellAutoEdgeConstraints(shell, constraintValue);
                StructuralModelMutationService.CommitShell(shell);
                changedCount++;
            }
            if (changedCount == 0)
            {
                // Language 1 gets Arabic text. Every other language, Russian included, gets
                // English here.
                string message = fullStructure
                    ? (Myglobals.TheLanguage == 1 ? "لا توجد سطوح مطابقة في المنشأ." : "No matching shells in the model.")
                    : (Myglobals.TheLanguage == 1 ? "حدّد جداراً أو بلاطة ظاهرة ثم طبّق، أو فعّل التطبيق على كامل المنشأ." : "Select a visible wall or floor, or enable Apply to Full Structure.");
                MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // Marks the model as modified only when at least one shell changed.
                Myglobals.TheFileIsChanged = 1;
                // Exceptions from the refresh and redraw are swallowed. The shells are already
                // changed and committed at this point, so a failed refresh does not undo them.
                try
                {
                    if (_main != null)
                    {
                        _main.MakeTempFiles(true);
                        _main.SellectStructur(0);
                        _main.FillSellectedList();
                    }
                }
                catch
                {
                }
                try
                {
                    // Redraws the 2D, elevation and 3D views in turn.
                    DROWcls drawer = new DROWcls();
                    drawer.Render2d();
                    drawer.Renderelev();
                    drawer.Render3d();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Close runs even when doit returned early on the empty-filter message.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            doit();
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            doit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer defaults: create constraints, Walls and Floors checked, and Apply to Full
        /// Structure checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.button3 = new Button();
            this.button1 = new Button();
            this.groupBox1 = new GroupBox();
            this.checkBox2 = new CheckBox();
            this.checkBox1 = new CheckBox();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.checkBox3 = new CheckBox();
            this.button2 = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button3
            // 
            this.button3.Location = new Point(219, 191);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 25;
            this.button3.Text = "Apply";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // button1
            // 
            this.button1.Location = new Point(37, 191);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 23;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBox2);
            this.groupBox1.Controls.Add(this.checkBox1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(298, 124);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Options";
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Checked = true;
            this.checkBox2.CheckState = CheckState.Checked;
            this.checkBox2.Location = new Point(44, 100);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(55, 17);
            this.checkBox2.TabIndex = 10;
            this.checkBox2.Text = "Floors";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = CheckState.Checked;
            this.checkBox1.Location = new Point(44, 77);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(51, 17);
            this.checkBox1.TabIndex = 9;
            this.checkBox1.Text = "Walls";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Checked = true;
            this.radioButton2.Location = new Point(25, 49);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new Size(185, 17);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Create Edge Constraints around";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new Point(25, 20);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(188, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.Text = "Do NOT Create Edge Constraints";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Checked = true;
            this.checkBox3.CheckState = CheckState.Checked;
            this.checkBox3.Location = new Point(16, 152);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(227, 17);
            this.checkBox3.TabIndex = 11;
            this.checkBox3.Text = "Apply to Full Structure (not just Selection)";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Location = new Point(129, 191);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 24;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // AutoEdgeConstraintsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(324, 226);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button2);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "AutoEdgeConstraintsForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Shell Assignment - Auto Edge Constraints";
            this.Load += new EventHandler(this.AutoEdgeConstraintsForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
