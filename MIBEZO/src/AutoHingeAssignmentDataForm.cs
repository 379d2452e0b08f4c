/*
 * Edits one frame hinge assignment that is filled in automatically from ASCE 41-17 tables. The
 * constructor builds a new Result from a seed, or from PushOver defaults when the seed is null.
 * Load maps Result onto the combo box and radio buttons. OK maps the controls back into Result and
 * closes with DialogResult.OK, and the caller should read Result only in that case.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public class AutoHingeAssignmentDataForm : Form
    {
        private IContainer components;
        private Label labelAutoType;
        private ComboBox comboAutoType;
        private Label labelTable;
        private ComboBox comboTable;
        private GroupBox groupDof;
        private RadioButton radioM2;
        private RadioButton radioM3;
        private GroupBox groupCapacity;
        private RadioButton radioDropAfterE;
        private RadioButton radioExtrapolate;
        private Button buttonOk;
        private Button buttonCancel;

        /// <summary>
        /// RelativeDistance is copied from the seed and never changed by this form.
        /// </summary>
        public MIBEZO.Classes.StructuralFrameHingeAssignment Result { get; private set; }

        public AutoHingeAssignmentDataForm(MIBEZO.Classes.StructuralFrameHingeAssignment seed)
        {
            InitializeComponent();
            // A fresh object is built, so the form never writes to the seed. Cancel therefore
            // leaves the caller's data unchanged.
            Result = new MIBEZO.Classes.StructuralFrameHingeAssignment
            {
                RelativeDistance = seed != null ? seed.RelativeDistance : 0.0,
                Dof = seed != null ? seed.Dof : 1,
                AutoTable = seed != null ? seed.AutoTable : PushOver.DefaultAutoHingeTable,
                DropAfterE = seed != null ? seed.DropAfterE : PushOver.DefaultDropAfterE,
                PropertyName = seed != null ? seed.PropertyName : "Auto M3"
            };
        }

        private void AutoHingeAssignmentDataForm_Load(object sender, EventArgs e)
        {
            comboAutoType.Items.Clear();
            comboAutoType.Items.Add("From Tables in ASCE 41-17");
            comboAutoType.SelectedIndex = 0;

            comboTable.Items.Clear();
            comboTable.Items.Add("Table 10-7 (Concrete Beams - Flexure)");
            comboTable.Items.Add("Tables 10-8 and 10-9 (Concrete Columns)");
            // Any AutoTable value other than 0 selects the columns table at index 1.
            comboTable.SelectedIndex = Result.AutoTable == 0 ? 0 : 1;

            // Dof 0 means M2, and any other value means M3. DropAfterE is treated as a flag where
            // any nonzero value means drop load.
            if (Result.Dof == 0) radioM2.Checked = true; else radioM3.Checked = true;
            if (Result.DropAfterE != 0) radioDropAfterE.Checked = true; else radioExtrapolate.Checked = true;

            // Language 1 and 2 replace the designer's English texts. Any other value keeps
            // English.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "بيانات إسناد Auto Hinge";
                labelAutoType.Text = "نوع Auto Hinge";
                labelTable.Text = "جدول الهينج";
                groupDof.Text = "درجة الحرية";
                groupCapacity.Text = "سلوك التحمل بعد النقطة E";
                radioDropAfterE.Text = "إسقاط الحمل بعد النقطة E";
                radioExtrapolate.Text = "استقراء بعد النقطة E";
                buttonOk.Text = "موافق";
                buttonCancel.Text = "إلغاء";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Данные Auto Hinge";
                labelAutoType.Text = "Тип Auto Hinge";
                labelTable.Text = "Таблица шарнира";
                groupDof.Text = "Степень свободы";
                groupCapacity.Text = "Несущая способность после E";
                radioDropAfterE.Text = "Сброс нагрузки после E";
                radioExtrapolate.Text = "Экстраполяция после E";
                buttonOk.Text = "ОК";
                buttonCancel.Text = "Отмена";
            }
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // A missing selection (index -1) also maps to table 0.
            Result.AutoTable = comboTable.SelectedIndex <= 0 ? 0 : 1;
            Result.Dof = radioM2.Checked ? 0 : 1;
            Result.DropAfterE = radioDropAfterE.Checked ? 1 : 0;
            // The property name always follows the chosen DOF, so a custom seed name is replaced
            // on OK.
            Result.PropertyName = Result.Dof == 0 ? "Auto M2" : "Auto M3";
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelAutoType = new Label();
            comboAutoType = new ComboBox();
            labelTable = new Label();
            comboTable = new ComboBox();
            groupDof = new GroupBox();
            radioM2 = new RadioButton();
            radioM3 = new RadioButton();
            groupCapacity = new GroupBox();
            radioDropAfterE = new RadioButton();
            radioExtrapolate = new RadioButton();
            buttonOk = new Button();
            buttonCancel = new Button();
            groupDof.SuspendLayout();
            groupCapacity.SuspendLayout();
            SuspendLayout();

            labelAutoType.AutoSize = true;
            labelAutoType.Location = new Point(12, 15);
            labelAutoType.Name = "labelAutoType";
            labelAutoType.Size = new Size(85, 13);
            labelAutoType.TabIndex = 0;
            labelAutoType.Text = "Auto Hinge Type";

            comboAutoType.DropDownStyle = ComboBoxStyle.DropDownList;
            comboAutoType.FormattingEnabled = true;
            comboAutoType.Location = new Point(15, 31);
            comboAutoType.Name = "comboAutoType";
            comboAutoType.Size = new Size(340, 21);
            comboAutoType.TabIndex = 1;

            labelTable.AutoSize = true;
            labelTable.Location = new Point(12, 65);
            labelTable.Name = "labelTable";
            labelTable.Size = new Size(97, 13);
            labelTable.TabIndex = 2;
            labelTable.Text = "Select a Hinge Table";

            comboTable.DropDownStyle = ComboBoxStyle.DropDownList;
            comboTable.FormattingEnabled = true;
            comboTable.Location = new Point(15, 81);
            comboTable.Name = "comboTable";
            comboTable.Size = new Size(340, 21);
            comboTable.TabIndex = 3;

            groupDof.Controls.Add(radioM3);
            groupDof.Controls.Add(radioM2);
            groupDof.Location = new Point(15, 115);
            groupDof.Name = "groupDof";
            groupDof.Size = new Size(340, 55);
            groupDof.TabIndex = 4;
            groupDof.TabStop = false;
            groupDof.Text = "Degree of Freedom";

            radioM2.AutoSize = true;
            radioM2.Location = new Point(15, 22);
            radioM2.Name = "radioM2";
            radioM2.Size = new Size(41, 17);
            radioM2.TabIndex = 0;
            radioM2.Text = "M2";
            radioM2.UseVisualStyleBackColor = true;

            radioM3.AutoSize = true;
            radioM3.Checked = true;
            radioM3.Location = new Point(80, 22);
            radioM3.Name = "radioM3";
            radioM3.Size = new Size(41, 17);
            radioM3.TabIndex = 1;
            radioM3.TabStop = true;
            radioM3.Text = "M3";
            radioM3.UseVisualStyleBackColor = true;

            groupCapacity.Controls.Add(radioExtrapolate);
            groupCapacity.Controls.Add(radioDropAfterE);
            groupCapacity.Location = new Point(15, 180);
            groupCapacity.Name = "groupCapacity";
            groupCapacity.Size = new Size(340, 70);
            groupCapacity.TabIndex = 5;
            groupCapacity.TabStop = false;
            groupCapacity.Text = "Deformation Controlled Hinge Load Carrying Capacity";

            radioDropAfterE.AutoSize = true;
            radioDropAfterE.Checked = true;
            radioDropAfterE.Location = new Point(15, 22);
            radioDropAfterE.Name = "radioDropAfterE";
            radioDropAfterE.Size = new Size(152, 17);
            radioDropAfterE.TabIndex = 0;
            radioDropAfterE.TabStop = true;
            radioDropAfterE.Text = "Drops Load After Point E";
            radioDropAfterE.UseVisualStyleBackColor = true;

            radioExtrapolate.AutoSize = true;
            radioExtrapolate.Location = new Point(15, 42);
            radioExtrapolate.Name = "radioExtrapolate";
            radioExtrapolate.Size = new Size(160, 17);
            radioExtrapolate.TabIndex = 1;
            radioExtrapolate.Text = "Is Extrapolated After Point E";
            radioExtrapolate.UseVisualStyleBackColor = true;

            buttonOk.Location = new Point(110, 265);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.TabIndex = 6;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);

            buttonCancel.Location = new Point(191, 265);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 7;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(374, 300);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(groupCapacity);
            Controls.Add(groupDof);
            Controls.Add(comboTable);
            Controls.Add(labelTable);
            Controls.Add(comboAutoType);
            Controls.Add(labelAutoType);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "AutoHingeAssignmentDataForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Auto Hinge Assignment Data";
            Load += new EventHandler(this.AutoHingeAssignmentDataForm_Load);
            groupDof.ResumeLayout(false);
            groupDof.PerformLayout();
            groupCapacity.ResumeLayout(false);
            groupCapacity.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
