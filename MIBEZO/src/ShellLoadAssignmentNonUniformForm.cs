/*
 * A Windows Forms dialog that adds, replaces or deletes a non-uniform load, given by A·x + B·y +
 * C·z + D, on every selected shell. On load it translates its labels, fills the pattern list from
 * the load store and defaults the direction to Gravity. OK and Apply both run setthevalue, which
 * reads the inputs once and walks all shells through StructuralModelAnalysisBridge. For each
 * selected shell it edits the numbered load slots and commits the shell with
 * StructuralModelMutationService, and it refreshes the main form and both views once at the end.
 * Each shell keeps its loads in 1-based slots plus a count: RemoveLoadsForPattern compacts the
 * slots and AssignNonUniform appends after the count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static ETABSv1.cSapModel;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Holds no model data of its own. Every load edit goes straight to the bridge through the
    /// static helpers below, so the dialog can be closed at any time without losing what Apply
    /// already wrote.
    /// </summary>
    public class ShellLoadAssignmentNonUniformForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// The main form is captured once when the dialog is created and is used later to refresh
        /// the model after a change.
        /// </summary>
        Form mainForm = MainForm.TryGetMainForm();
        System.ComponentModel.IContainer components = null;

        public ShellLoadAssignmentNonUniformForm()
        {
            // Builds the controls with English text and the defaults: every coefficient box holds
            // "0", Replace is the checked option and Use All Values is the checked restriction.
            // The Load handler then replaces the texts for other languages.
            InitializeComponent();
        }

        /// <summary>
        /// Runs once before the dialog first shows. It changes texts only, so the option and
        /// restriction defaults set in InitializeComponent still hold after it.
        /// </summary>
        private void ShellLoadAssignmentNonUniformForm_Load(object sender, System.EventArgs e)
        {
            // Language 1 uses Arabic labels and language 2 uses Russian labels. Any other value
            // keeps the English text set in InitializeComponent.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "إسناد حمولات سطح - غير منتظمة";
                button1.Text = "إدخال"; button2.Text = "إغلاق"; button3.Text = "تطبيق";
                groupBox2.Text = "خيارات";
                radioButton1.Text = "إضافة إلى الحمولة الموجودة";
                radioButton2.Text = "استبدال الحمولة الموجودة";
                radioButton3.Text = "حذف الحمولة الموجودة";
                label7.Text = "اسم نمط الحمولة";
                groupBox5.Text = "معادلة الحمولة غير المنتظمة";
                labelEq.Text = "الحمولة عند النقطة (x,y,z) = A·x + B·y + C·z + D";
                labelNote.Text = "x و y و z في جملة الإحداثيات العامة";
                label8.Text = "اتجاه تطبيق الحمولة";
                groupBoxRestrict.Text = "قيود";
                radioRestrictAll.Text = "استخدام كل القيم";
                radioRestrictZeroNeg.Text = "تصفير القيم السالبة";
                radioRestrictZeroPos.Text = "تصفير القيم الموجبة";
            }
            if (Myglobals.TheLanguage == 2)
            {
                Text = "Назначение нагрузки оболочки - неравномерная";
                button1.Text = "Войти"; button2.Text = "Отмена"; button3.Text = "Применить";
                groupBox2.Text = "Варианты";
                radioButton1.Text = "Добавить в существующую нагрузку";
                radioButton2.Text = "Заменить существующую нагрузку";
                radioButton3.Text = "Удалить существующую нагрузку";
                label7.Text = "Нагрузки имя шаблона";
                groupBox5.Text = "Неравномерная нагрузка";
                labelEq.Text = "Нагрузка в точке (x,y,z) = A·x + B·y + C·z + D";
                labelNote.Text = "x, y и z в глобальной системе координат";
                label8.Text = "Направление нагрузки";
                groupBoxRestrict.Text = "Ограничения";
                radioRestrictAll.Text = "Использовать все значения";
                radioRestrictZeroNeg.Text = "Обнулить отрицательные";
                radioRestrictZeroPos.Text = "Обнулить положительные";
            }

            // When no load patterns exist, the combo stays empty and setthevalue falls back to
            // pattern index 0.
            if (Loads.Number > 0)
            {
                // Items are added in pattern order 1..Loads.Number, so the combo index maps to a
                // pattern number without any lookup table.
                for (int i = 1; i <= Loads.Number; i++)
                    comboBox1.Items.Add(LoadsStoreAccess.EnsureLoadPattern(i).Name);
                // Selecting the first item means a pattern is always chosen when at least one
                // exists.
                comboBox1.SelectedIndex = 0;
            }

            // Default: Gravity direction (index 5)
            comboBox2.SelectedIndex = 5;

            // Apply is disabled while Myglobals.IfAnalysis is 1. OK still applies the values.
            if (Myglobals.IfAnalysis == 1)
                button3.Enabled = false;
        }

        /// <summary>
        /// Closes without applying. Changes already written by Apply stay in the model.
        /// </summary>
        private void button2_Click(object sender, System.EventArgs e) => Close();

        /// <summary>
        /// OK applies before closing, even while Apply is disabled during analysis.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            setthevalue();
            Close();
        }

        /// <summary>
        /// Apply leaves the dialog open, so several patterns or equations can be assigned in a row.
        /// </summary>
        private void button3_Click(object sender, System.EventArgs e) => setthevalue();

        /// <summary>
        /// Returns 0 for an empty box or for text that does not parse. For example, "-" or "."
        /// alone both give 0. TryParse uses the current culture.
        /// </summary>
        private static double ParseBox(TextBox box)
        {
            if (box == null || string.IsNullOrWhiteSpace(box.Text)) return 0.0;
            double v;
            // The bool result is ignored. On failure TryParse writes 0 to v, which is how bad text
            // turns into 0.
            double.TryParse(box.Text, out v);
            return v;
        }

        /// <summary>
        /// Reads the equation, pattern, direction and restriction once, then applies the chosen
        /// option to every selected shell and commits each shell that is not skipped.
        /// </summary>
        private void setthevalue()
        {
            // The coefficients are read once before the shell loop, so every selected shell gets
            // the same equation.
            double A = ParseBox(textA);
            double B = ParseBox(textB);
            double C = ParseBox(textC);
            double D = ParseBox(textD);

            // direction combobox: 0=Local1,1=Local2,2=Local3,3=GlobalX,4=GlobalY,5=Gravity
            int directionIdx = comboBox2.SelectedIndex >= 0 ? comboBox2.SelectedIndex : 0;

            // The pattern is stored as a zero-based combo index. Item k is load pattern k+1,
            // because the list is filled from 1 to Loads.Number in order.
            int patternIdx = comboBox1.SelectedIndex >= 0 ? comboBox1.SelectedIndex : 0;

            // 0 uses all values, 1 zeros the negative values and 2 zeros the positive values. When
            // neither zero option is checked, the result is 0.
            int restriction = 0; // 0 none, 1 zero negative, 2 zero positive
            // radioRestrictAll is never tested. Leaving restriction at 0 covers it.
            if (radioRestrictZeroNeg.Checked) restriction = 1;
            else if (radioRestrictZeroPos.Checked) restriction = 2;

            // An exactly zero equation means there is no load to add.
            bool equationNonZero = Math.Abs(A) > 0.0 || Math.Abs(B) > 0.0 || Math.Abs(C) > 0.0 || Math.Abs(D) > 0.0;

            // Set to 1 by the first selected shell, and used only to decide whether the model is
            // refreshed.
            int ifun = 0;

            // Shell indices are 1-based and run up to the current shell count from the bridge.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                // A shell counts as selected when it is selected as a whole (Select All, a
                // window) or when any one of its edge lines is selected. The scan stops at the
                // first selected line.
                int sel = StructuralModelAnalysisBridge.GetShellSelected(i) == 1 ? 1 : 0;
                // Edge lines are numbered 1..GetShellPointNumbers(i), one per corner point.
                for (int j = 1; j <= StructuralModelAnalysisBridge.GetShellPointNumbers(i); j++)
                {
                    if (StructuralModelAnalysisBridge.GetShellSelectedLine(i, j) == 1)
                    {
                        sel = 1;
                        break;
                    }
                }
                if (sel != 1) continue;

                // This is set for every selected shell, even when nothing is assigned, so the
                // model refresh below still runs.
                ifun = 1;
                // li is the shell's current load count. A new load goes into slot li+1, so a shell
                // with 2 loads gets slot 3 and a count of 3.
                int li = StructuralModelAnalysisBridge.GetShellLoadNumber(i);

                if (radioButton1.Checked)
                {
                    // When all four coefficients are zero, Add skips the shell before CommitShell,
                    // so that shell is not committed.
                    if (!equationNonZero) continue;
                    // Add leaves any existing load of the same pattern in place, so a shell can
                    // carry two loads of one pattern.
                    AssignNonUniform(i, li + 1, patternIdx, directionIdx, A, B, C, D, restriction);
                }
                else if (radioButton2.Checked)
                {
                    // Replace first strips every load of this pattern from the shell and then
                    // rereads the count. The new load is appended after the compacted list rather
                    // than at the old count.
                    RemoveLoadsForPattern(i, patternIdx);
                    // Example: slots holding patterns [0, 1, 0] with pattern 0 chosen compact to
                    // [1] with count 1, so the new load goes into slot 2.
                    li = StructuralModelAnalysisBridge.GetShellLoadNumber(i);
                    // When all four coefficients are zero, Replace behaves like Delete: the old
                    // loads of the pattern are removed and nothing is added.
                    if (equationNonZero)
                        AssignNonUniform(i, li + 1, patternIdx, directionIdx, A, B, C, D, restriction);
                }
                else if (radioButton3.Checked)
                {
                    // Delete ignores the coefficients, direction and restriction.
                    RemoveLoadsForPattern(i, patternIdx);
                }

                // Reached for Replace and Delete even when the shell's loads did not change.
                StructuralModelMutationService.CommitShell(i);
            }

            // The model is only marked changed and redrawn when at least one shell was selected.
            if (ifun == 1)
            {
                // The casts below require TryGetMainForm to have returned a MainForm when the
                // dialog was built.
                Myglobals.TheFileIsChanged = 1;
                ((MainForm)mainForm).MakeTempFiles(true);
                ((MainForm)mainForm).SellectStructur(0);
                ((MainForm)mainForm).FillSellectedList();
                // A new renderer is created for each apply, and both the 2D and 3D views are
                // redrawn.
                DROWcls drow = new DROWcls();
                drow.Render2d();
                drow.Render3d();
            }
        }

        /// <summary>
        /// Writes every field of the slot, so stale values that compaction left past the count are
        /// fully overwritten when the slot is reused.
        /// </summary>
        static void AssignNonUniform(int shellIndex, int loadIndex, int pattern, int direction, double a, double b, double c, double d, int restriction)
        {
            // The count is raised before the slot is filled, so the new load occupies slot
            // count+1. Callers pass the current count plus one.
            StructuralModelAnalysisBridge.SetShellLoadNumber(shellIndex, loadIndex);
            StructuralModelAnalysisBridge.SetShellLoadType(shellIndex, loadIndex, 1);
            // The uniform value is set to zero so that the load comes only from A·x + B·y + C·z +
            // D. Type 1 marks the slot as non-uniform.
            StructuralModelAnalysisBridge.SetShellLoadUniform(shellIndex, loadIndex, 0.0);
            // direction is the raw combo index (0..5) and is stored without mapping.
            StructuralModelAnalysisBridge.SetShellLoadDirection(shellIndex, loadIndex, direction);
            StructuralModelAnalysisBridge.SetShellLoadPattern(shellIndex, loadIndex, pattern);
            StructuralModelAnalysisBridge.SetShellLoadA(shellIndex, loadIndex, a);
            StructuralModelAnalysisBridge.SetShellLoadB(shellIndex, loadIndex, b);
            StructuralModelAnalysisBridge.SetShellLoadC(shellIndex, loadIndex, c);
            StructuralModelAnalysisBridge.SetShellLoadD(shellIndex, loadIndex, d);
            // Stores the restriction code 0, 1 or 2 from setthevalue with the load itself, so each
            // load keeps its own rule.
            StructuralModelAnalysisBridge.SetShellLoadRestriction(shellIndex, loadIndex, restriction);
        }

        /// <summary>
        /// Removes every load of one pattern from a shell and keeps the remaining loads in their
        /// original order. With no loads, total is 0, the loop does not run and the count is not
        /// touched.
        /// </summary>
        static void RemoveLoadsForPattern(int shellIndex, int pattern)
        {
            int total = StructuralModelAnalysisBridge.GetShellLoadNumber(shellIndex);
            int newCount = 0;
            for (int i = 1; i <= total; i++)
            {
                // The stored pattern is the zero-based combo index written by AssignNonUniform, so
                // it is compared with that same index.
                int p = StructuralModelAnalysisBridge.GetShellLoadPattern(shellIndex, i);
                if (p == pattern) continue;
                newCount++;
                // Loads are compacted in place: each kept load slides down to the next free slot,
                // so with loads 1..4 and load 2 matching, 3 moves to 2 and 4 moves to 3, and the
                // count drops from 4 to 3. The source slot is never below the target, so no kept
                // load is overwritten before it is read.
                if (newCount != i) CopyShellLoad(shellIndex, i, newCount);
            }
            // The count is only written when something was removed. The slots past the new count
            // keep their old values and are treated as unused.
            if (newCount != total) StructuralModelAnalysisBridge.SetShellLoadNumber(shellIndex, newCount);
        }

        /// <summary>
        /// Copies every stored field of one load slot to another on the same shell. The load count
        /// is left unchanged.
        /// </summary>
        static void CopyShellLoad(int shellIndex, int from, int to)
        {
            // The nine fields copied here are the ones AssignNonUniform writes, so a moved load
            // also keeps its type and uniform value.
            StructuralModelAnalysisBridge.SetShellLoadType(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadType(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadUniform(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadUniform(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadDirection(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadDirection(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadPattern(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadPattern(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadA(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadA(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadB(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadB(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadC(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadC(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadD(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadD(shellIndex, from));
            StructuralModelAnalysisBridge.SetShellLoadRestriction(shellIndex, to, StructuralModelAnalysisBridge.GetShellLoadRestriction(shellIndex, from));
        }

        // Accept digits, one decimal point and a leading minus sign; reject letters/symbols
        private void Coeff_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Non-bitwise & is used here, so all the conditions are evaluated. Control characters
            // are let through so that editing keys still work.
            if (!Char.IsControl(e.KeyChar) & !Char.IsDigit(e.KeyChar) & e.KeyChar != '.' & e.KeyChar != '-' )
                e.Handled = true;
            // Only one decimal point is allowed per box.
            if (e.KeyChar == '.' & (sender as System.Windows.Forms.TextBox).Text.IndexOf('.') > -1)
                e.Handled = true;
            // A minus sign is only accepted at the caret position 0.
            if (e.KeyChar == '-' & (sender as System.Windows.Forms.TextBox).SelectionStart != 0)
                e.Handled = true;
        }

        /// <summary>
        /// components is disposed only when disposing is true. base.Dispose then disposes the
        /// form's child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The unit labels show kN/m³ for A to C and kN/m² for D. They are text only: setthevalue
        /// applies no unit conversion. Coeff_KeyPress is attached to the four coefficient boxes,
        /// and the Load handler is wired last.
        /// </summary>
        private void InitializeComponent()
        {
            radioButton1 = new System.Windows.Forms.RadioButton();
            radioButton2 = new System.Windows.Forms.RadioButton();
            radioButton3 = new System.Windows.Forms.RadioButton();
            groupBox5 = new System.Windows.Forms.GroupBox();
            labelEq = new System.Windows.Forms.Label();
            labelNote = new System.Windows.Forms.Label();
            labelA = new System.Windows.Forms.Label(); textA = new System.Windows.Forms.TextBox(); labelUnitA = new System.Windows.Forms.Label();
            labelB = new System.Windows.Forms.Label(); textB = new System.Windows.Forms.TextBox(); labelUnitB = new System.Windows.Forms.Label();
            labelC = new System.Windows.Forms.Label(); textC = new System.Windows.Forms.TextBox(); labelUnitC = new System.Windows.Forms.Label();
            labelD = new System.Windows.Forms.Label(); textD = new System.Windows.Forms.TextBox(); labelUnitD = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label(); comboBox2 = new System.Windows.Forms.ComboBox();
            label7 = new System.Windows.Forms.Label();
            button2 = new System.Windows.Forms.Button();
            button1 = new System.Windows.Forms.Button();
            button3 = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            comboBox1 = new System.Windows.Forms.ComboBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            groupBoxRestrict = new System.Windows.Forms.GroupBox();
            radioRestrictAll = new System.Windows.Forms.RadioButton();
            radioRestrictZeroNeg = new System.Windows.Forms.RadioButton();
            radioRestrictZeroPos = new System.Windows.Forms.RadioButton();
            groupBox5.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBoxRestrict.SuspendLayout();
            SuspendLayout();
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Location = new System.Drawing.Point(6, 23);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new System.Drawing.Size(123, 17);
            radioButton1.TabIndex = 5;
            radioButton1.Text = "Add to Existing Load";
            radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Checked = true;
            radioButton2.Location = new System.Drawing.Point(6, 49);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new System.Drawing.Size(129, 17);
            radioButton2.TabIndex = 6;
            radioButton2.TabStop = true;
            radioButton2.Text = "Replace Existing Load";
            radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton3
            // 
            radioButton3.AutoSize = true;
            radioButton3.Location = new System.Drawing.Point(7, 72);
            radioButton3.Name = "radioButton3";
            radioButton3.Size = new System.Drawing.Size(122, 17);
            radioButton3.TabIndex = 7;
            radioButton3.TabStop = true;
            radioButton3.Text = "Delete Existing Load";
            radioButton3.UseVisualStyleBackColor = true;
            // 
            // groupBox5 : equation inputs
            // 
            groupBox5.Controls.Add(labelEq);
            groupBox5.Controls.Add(labelNote);
            groupBox5.Controls.Add(labelA);
            groupBox5.Controls.Add(labelB);
            groupBox5.Controls.Add(labelC);
            groupBox5.Controls.Add(labelD);
            groupBox5.Controls.Add(textA);
            groupBox5.Controls.Add(textB);
            groupBox5.Controls.Add(textC);
            groupBox5.Controls.Add(textD);
            groupBox5.Controls.Add(labelUnitA);
            groupBox5.Controls.Add(labelUnitB);
            groupBox5.Controls.Add(labelUnitC);
            groupBox5.Controls.Add(labelUnitD);
            groupBox5.Controls.Add(label8);
            groupBox5.Controls.Add(comboBox2);
            groupBox5.Location = new System.Drawing.Point(12, 74);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new System.Drawing.Size(400, 200);
            groupBox5.TabIndex = 20;
            groupBox5.TabStop = false;
            groupBox5.Text = "Non-uniform Load Equation";

            labelEq.AutoSize = true;
            labelEq.Location = new System.Drawing.Point(9, 22);
            labelEq.Name = "labelEq";
            labelEq.Size = new System.Drawing.Size(280, 13);
            labelEq.TabIndex = 0;
            labelEq.Text = "Load at Point (x, y, z) = A x + B y + C z + D";

            labelNote.AutoSize = true;
            labelNote.Location = new System.Drawing.Point(9, 42);
            labelNote.Name = "labelNote";
            labelNote.Size = new System.Drawing.Size(220, 13);
            labelNote.TabIndex = 1;
            labelNote.Text = "x, y, and z are in the Global coordinate system";

            // A
            labelA.AutoSize = true; labelA.Location = new System.Drawing.Point(12, 70); labelA.Name = "labelA"; labelA.Size = new System.Drawing.Size(14, 13); labelA.Text = "A";
            textA.Location = new System.Drawing.Point(40, 67); textA.Name = "textA"; textA.Size = new System.Drawing.Size(80, 20); textA.Text = "0";
            textA.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Coeff_KeyPress);
            labelUnitA.AutoSize = true; labelUnitA.Location = new System.Drawing.Point(126, 70); labelUnitA.Name = "labelUnitA"; labelUnitA.Size = new System.Drawing.Size(40, 13); labelUnitA.Text = "kN/m³";

            // B
            labelB.AutoSize = true; labelB.Location = new System.Drawing.Point(200, 70); labelB.Name = "labelB"; labelB.Size = new System.Drawing.Size(14, 13); labelB.Text = "B";
            textB.Location = new System.Drawing.Point(228, 67); textB.Name = "textB"; textB.Size = new System.Drawing.Size(80, 20); textB.Text = "0";
            textB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Coeff_KeyPress);
            labelUnitB.AutoSize = true; labelUnitB.Location = new System.Drawing.Point(314, 70); labelUnitB.Name = "labelUnitB"; labelUnitB.Size = new System.Drawing.Size(40, 13); labelUnitB.Text = "kN/m³";

            // C
            labelC.AutoSize = true; labelC.Location = new System.Drawing.Point(12, 100); labelC.Name = "labelC"; labelC.Size = new System.Drawing.Size(14, 13); labelC.Text = "C";
            textC.Location = new System.Drawing.Point(40, 97); textC.Name = "textC"; textC.Size = new System.Drawing.Size(80, 20); textC.Text = "0";
            textC.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Coeff_KeyPress);
            labelUnitC.AutoSize = true; labelUnitC.Location = new System.Drawing.Point(126, 100); labelUnitC.Name = "labelUnitC"; labelUnitC.Size = new System.Drawing.Size(40, 13); labelUnitC.Text = "kN/m³";

            // D
            labelD.AutoSize = true; labelD.Location = new System.Drawing.Point(200, 100); labelD.Name = "labelD"; labelD.Size = new System.Drawing.Size(14, 13); labelD.Text = "D";
            textD.Location = new System.Drawing.Point(228, 97); textD.Name = "textD"; textD.Size = new System.Drawing.Size(80, 20); textD.Text = "0";
            textD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Coeff_KeyPress);
            labelUnitD.AutoSize = true; labelUnitD.Location = new System.Drawing.Point(314, 100); labelUnitD.Name = "labelUnitD"; labelUnitD.Size = new System.Drawing.Size(40, 13); labelUnitD.Text = "kN/m²";

            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(9, 145);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(143, 13);
            label8.TabIndex = 10;
            label8.Text = "Direction of Load Application";

            comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox2.FormattingEnabled = true;
            comboBox2.Items.AddRange(new object[] {
                                                              "Local-1",
                                                              "Local-2",
                                                              "Local-3",
                                                              "Global-X",
                                                              "Global-Y",
                                                              "Gravity"});
            comboBox2.Location = new System.Drawing.Point(176, 142);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new System.Drawing.Size(140, 21);
            comboBox2.TabIndex = 9;

            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(25, 24);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(99, 13);
            label7.TabIndex = 1;
            label7.Text = "Load Pattern Name";
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new System.Drawing.Point(222, 19);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(140, 21);
            comboBox1.TabIndex = 0;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(label7);
            groupBox3.Controls.Add(comboBox1);
            groupBox3.Location = new System.Drawing.Point(12, 12);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(650, 56);
            groupBox3.TabIndex = 19;
            groupBox3.TabStop = false;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(radioButton1);
            groupBox2.Controls.Add(radioButton2);
            groupBox2.Controls.Add(radioButton3);
            groupBox2.Location = new System.Drawing.Point(430, 74);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(232, 100);
            groupBox2.TabIndex = 14;
            groupBox2.TabStop = false;
            groupBox2.Text = "Options";

            // Restrictions group
            groupBoxRestrict.Controls.Add(radioRestrictAll);
            groupBoxRestrict.Controls.Add(radioRestrictZeroNeg);
            groupBoxRestrict.Controls.Add(radioRestrictZeroPos);
            groupBoxRestrict.Location = new System.Drawing.Point(430, 180);
            groupBoxRestrict.Name = "groupBoxRestrict";
            groupBoxRestrict.Size = new System.Drawing.Size(232, 94);
            groupBoxRestrict.TabIndex = 21;
            groupBoxRestrict.TabStop = false;
            groupBoxRestrict.Text = "Restrictions";

            radioRestrictAll.AutoSize = true;
            radioRestrictAll.Checked = true;
            radioRestrictAll.Location = new System.Drawing.Point(6, 20);
            radioRestrictAll.Name = "radioRestrictAll";
            radioRestrictAll.Size = new System.Drawing.Size(100, 17);
            radioRestrictAll.TabStop = true;
            radioRestrictAll.Text = "Use All Values";

            radioRestrictZeroNeg.AutoSize = true;
            radioRestrictZeroNeg.Location = new System.Drawing.Point(6, 43);
            radioRestrictZeroNeg.Name = "radioRestrictZeroNeg";
            radioRestrictZeroNeg.Size = new System.Drawing.Size(130, 17);
            radioRestrictZeroNeg.Text = "Zero Negative Values";

            radioRestrictZeroPos.AutoSize = true;
            radioRestrictZeroPos.Location = new System.Drawing.Point(6, 66);
            radioRestrictZeroPos.Name = "radioRestrictZeroPos";
            radioRestrictZeroPos.Size = new System.Drawing.Size(124, 17);
            radioRestrictZeroPos.Text = "Zero Positive Values";
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(430, 290);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 15;
            button1.Text = "Ok";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            button2.Location = new System.Drawing.Point(511, 290);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(75, 23);
            button2.TabIndex = 17;
            button2.Text = "Close";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            button3.Location = new System.Drawing.Point(592, 290);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(70, 23);
            button3.TabIndex = 18;
            button3.Text = "Apply";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // form
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(674, 325);
            Controls.Add(groupBoxRestrict);
            Controls.Add(groupBox5);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(button3);
            Controls.Add(groupBox2);
            Controls.Add(groupBox3);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "ShellLoadAssignmentNonUniformForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Shell Load Assignment - Non-uniform";
            Load += new System.EventHandler(this.ShellLoadAssignmentNonUniformForm_Load);
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBoxRestrict.ResumeLayout(false);
            groupBoxRestrict.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// radioButton1, radioButton2 and radioButton3 are Add, Replace and Delete. setthevalue
        /// tests them in that order, and the first checked one wins.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label labelEq;
        private System.Windows.Forms.Label labelNote;
        private System.Windows.Forms.Label labelA;
        private System.Windows.Forms.Label labelB;
        private System.Windows.Forms.Label labelC;
        private System.Windows.Forms.Label labelD;
        /// <summary>
        /// textA to textD hold the equation coefficients, read by ParseBox.
        /// </summary>
        private System.Windows.Forms.TextBox textA;
        private System.Windows.Forms.TextBox textB;
        private System.Windows.Forms.TextBox textC;
        private System.Windows.Forms.TextBox textD;
        private System.Windows.Forms.Label labelUnitA;
        private System.Windows.Forms.Label labelUnitB;
        private System.Windows.Forms.Label labelUnitC;
        private System.Windows.Forms.Label labelUnitD;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// comboBox1 lists the load pattern names, and its selected index is the pattern value
        /// stored on each load.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label8;
        /// <summary>
        /// comboBox2 lists the six load directions, and its selected index is stored as the load's
        /// direction.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox2;
        private System.Windows.Forms.GroupBox groupBoxRestrict;
        private System.Windows.Forms.RadioButton radioRestrictAll;
        private System.Windows.Forms.RadioButton radioRestrictZeroNeg;
        private System.Windows.Forms.RadioButton radioRestrictZeroPos;
    }
}
