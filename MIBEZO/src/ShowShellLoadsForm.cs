/*
 * Lets the user choose a load pattern and a shell-load display mode, then writes those choices
 * into static display fields and redraws the views. On load, the saved values from Shell and
 * Myglobals are copied into the controls. LoadTypeChanged and comboBox1_SelectedIndexChanged are
 * then called to set which controls are enabled. LoadTypeChanged always ends by calling the
 * pattern handler, so OK and Apply depend on both the pattern and the temperature choice. OK and
 * Apply share ApplyLoadDisplay, and OK also closes. All lasting state sits in static fields, so
 * the dialog keeps nothing between openings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using MIBEZO.Classes;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Dialog that writes the static Shell load-display fields and then redraws the views. It shows
    /// nothing itself.
    /// </summary>
    public class ShowShellLoadsForm : Form
    {
        /// <summary>
        /// button3 is Apply: it runs ApplyLoadDisplay without closing, and its Enabled state always
        /// matches button1 (OK).
        /// </summary>
        private Button button3;
        private GroupBox groupBoxPattern, groupBoxType;
        private Label label1;
        private ComboBox comboBox1;
        private Button button2, button1;
        private RadioButton radioUniform, radioTemperature, radioWind, radioNonUniform, radioContours;
        private Label labelDirUniform, labelDirNonUniform, labelDirContour;
        /// <summary>
        /// The three combos hold the same six direction items in the same order, so one saved index
        /// works for any mode.
        /// </summary>
        private ComboBox comboDirUniform, comboDirNonUniform, comboDirContour;
        private CheckBox checkIncludeUniform, checkIncludeNonUniform, checkShow3D;
        private System.ComponentModel.IContainer components = null;

        public ShowShellLoadsForm()
        {
            InitializeComponent();
            // These are attached after InitializeComponent, so the designer's radioUniform.Checked
            // = true does not fire LoadTypeChanged before the form loads.
            radioUniform.CheckedChanged += new EventHandler(LoadTypeChanged);
            radioNonUniform.CheckedChanged += new EventHandler(LoadTypeChanged);
            radioContours.CheckedChanged += new EventHandler(LoadTypeChanged);
            radioTemperature.CheckedChanged += new EventHandler(LoadTypeChanged);
        }

        /// <summary>
        /// Copies the saved settings into the controls, swaps in translated text when a language is
        /// set, then computes the enabled states.
        /// </summary>
        private void ShowShellLoadsForm_Load(object sender, EventArgs e)
        {
            // Combo position i-1 holds pattern i. The zero-based SelectedIndex is what gets saved
            // and compared with PatternIndex.
            for (int i = 1; i <= Loads.Number; i++)
                comboBox1.Items.Add(LoadsStoreAccess.EnsureLoadPattern(i).Name);

            // Keeps the saved index in range. For example, a saved 7 with 3 patterns selects 2.
            // With no patterns nothing is selected and SelectedIndex stays -1.
            if (Loads.Number > 0)
                comboBox1.SelectedIndex = Math.Max(0, Math.Min(Myglobals.SelectedLoadPatterntoShow, Loads.Number - 1));

            // Any saved direction outside 0..5 falls back to index 5, the last combo item.
            comboDirUniform.SelectedIndex = ClampDir(Shell.LoadDisplayDirection);
            // All three combos get the same saved direction, so each mode opens showing the last
            // direction that was applied.
            comboDirNonUniform.SelectedIndex = ClampDir(Shell.LoadDisplayDirection);
            comboDirContour.SelectedIndex = ClampDir(Shell.LoadDisplayDirection);

            // Mode codes must match ApplyLoadDisplay: 0 uniform, 1 non-uniform, 2 contours, 3
            // temperature. Any other value shows as uniform.
            if (Shell.LoadDisplayMode == 1) radioNonUniform.Checked = true;
            else if (Shell.LoadDisplayMode == 2) radioContours.Checked = true;
            else if (Shell.LoadDisplayMode == 3) radioTemperature.Checked = true;
            else radioUniform.Checked = true;

            // Any nonzero flag counts as checked, and ApplyLoadDisplay writes back only 0 or 1.
            checkIncludeUniform.Checked = Shell.LoadDisplayIncludeUniform != 0;
            checkIncludeNonUniform.Checked = Shell.LoadDisplayIncludeNonUniform != 0;
            checkShow3D.Checked = Shell.LoadDisplayAs3DShape != 0;

            // Only languages 1 and 2 replace the English designer text.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "إظهار أحمال القشريات";
                label1.Text = "نمط الحمل";
                groupBoxType.Text = "نوع الحمل";
                radioUniform.Text = "قيم الحمولة المنتظمة";
                radioTemperature.Text = "قيم الحرارة";
                radioWind.Text = "ضغط الرياح";
                radioNonUniform.Text = "حمولة غير منتظمة";
                radioContours.Text = "إظهار كنتور في المسقط للبلاطات";
                labelDirUniform.Text = labelDirNonUniform.Text = labelDirContour.Text = "الاتجاه";
                checkIncludeUniform.Text = "تضمين الحمولات المنتظمة";
                checkIncludeNonUniform.Text = "تضمين الحمولات غير المنتظمة";
                checkShow3D.Text = "عرض الحمولة بشكل مجسم ثلاثي الأبعاد في OpenGL";
                button1.Text = "موافق";
                button2.Text = "إغلاق";
                button3.Text = "تطبيق";
            }

            if (Myglobals.TheLanguage == 2)
            {
                Text = "Показать нагрузки оболочек";
                label1.Text = "Шаблон нагрузки";
                groupBoxType.Text = "Тип нагрузки";
                radioUniform.Text = "Равномерные значения";
                radioTemperature.Text = "Температура";
                radioWind.Text = "Ветровое давление";
                radioNonUniform.Text = "Неравномерная нагрузка";
                radioContours.Text = "Контуры в плане для перекрытий";
                labelDirUniform.Text = labelDirNonUniform.Text = labelDirContour.Text = "Направление";
                checkIncludeUniform.Text = "Включить равномерные";
                checkIncludeNonUniform.Text = "Включить неравномерные";
                checkShow3D.Text = "Показать нагрузку объёмом в OpenGL";
                button1.Text = "ОК";
                button2.Text = "Закрыть";
                button3.Text = "Применять";
            }

            // An explicit call is needed because radioUniform is already checked by the designer.
            // Mode 0 therefore raises no CheckedChanged, and the enabled states would stay at
            // their designer defaults.
            LoadTypeChanged(null, null);
            comboBox1_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Out-of-range values map to 5. For example, -1 or 6 both give 5.
        /// </summary>
        private static int ClampDir(int d) { return d < 0 || d > 5 ? 5 : d; }

        /// <summary>
        /// Enables only the direction label and combo that belong to the checked radio, so
        /// temperature mode leaves all three disabled. Switching radios fires this twice, once for
        /// the radio being unchecked and once for the new one. Both calls read the current states,
        /// so the second call's result is the one that stays.
        /// </summary>
        private void LoadTypeChanged(object sender, EventArgs e)
        {
            bool uniform = radioUniform.Checked;
            bool nonUniform = radioNonUniform.Checked;
            bool contours = radioContours.Checked;
            comboDirUniform.Enabled = uniform;
            labelDirUniform.Enabled = uniform;
            comboDirNonUniform.Enabled = nonUniform;
            labelDirNonUniform.Enabled = nonUniform;
            comboDirContour.Enabled = contours;
            labelDirContour.Enabled = contours;
            // The include options are editable only in contour mode, but ApplyLoadDisplay saves
            // them in every mode.
            checkIncludeUniform.Enabled = contours;
            checkIncludeNonUniform.Enabled = contours;
            // Temperature mode searches a different load list, so the OK/Apply state must be
            // recomputed.
            comboBox1_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Enables OK and Apply only if some shell carries a load in the selected pattern, or a
        /// temperature load when temperature is chosen. The search stops at the first match.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The zero-based combo index is compared directly with PatternIndex. For example, the
            // second entry (pattern 2) gives pat 1. With no patterns, pat is -1 and only loads
            // whose PatternIndex is -1 match.
            int pat = comboBox1.SelectedIndex;
            bool hasData = false;
            bool temp = radioTemperature.Checked;
            // Shell ids run from 1. Ids that are not found or hold null are skipped.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                StructuralShellElement shell;
                if (!ShellStoreAccess.TryGetShell(i, out shell) || shell == null)
                    continue;
                if (temp)
                {
                    // A shell whose load list is null just counts as having no loads of that kind.
                    if (shell.TemperatureLoads != null)
                        for (int j = 0; j < shell.TemperatureLoads.Count; j++)
                            if (shell.TemperatureLoads[j] != null && shell.TemperatureLoads[j].PatternIndex == pat) { hasData = true; break; }
                }
                else if (shell.Loads != null)
                {
                    for (int j = 0; j < shell.Loads.Count; j++)
                        if (shell.Loads[j] != null && shell.Loads[j].PatternIndex == pat) { hasData = true; break; }
                }
                // The inner break leaves only the j loop. This exits the shell loop.
                if (hasData) break;
            }
            // If no shell matches, including when the model has no shells, both buttons stay
            // disabled and ApplyLoadDisplay cannot be reached.
            button1.Enabled = hasData;
            button3.Enabled = hasData;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            ApplyLoadDisplay();
            Close();
        }

        private void button3_Click(object sender, EventArgs e) { ApplyLoadDisplay(); }

        /// <summary>
        /// Closes without writing, so control changes made since the last Apply are lost.
        /// </summary>
        private void button2_Click(object sender, EventArgs e) { Close(); }

        private void ApplyLoadDisplay()
        {
            // In temperature mode none of the Shell fields, SelectedLoadPatterntoShow or the
            // ShowPower values are written. The display depends only on the zero-based index
            // passed here.
            if (radioTemperature.Checked)
            {
                // Temperature mode keeps the previously saved direction.
                DocumentViewService.ShowShellTemperatureLoadsAfterAssign(comboBox1.SelectedIndex);
                return;
            }
            // The index is saved so the dialog reopens on the same pattern.
            Myglobals.SelectedLoadPatterntoShow = comboBox1.SelectedIndex;
            // Joint and frame display are turned off and shell display is turned on.
            Joint.ShowPower = 0;
            Frame.ShowPower = 0;
            StructuralModelAnalysisBridge.SetShellShowPower(1);

            if (radioNonUniform.Checked)
            {
                // The codes written here are the ones Load reads back: 1 non-uniform, 2 contours,
                // 0 otherwise.
                Shell.LoadDisplayMode = 1;
                Shell.LoadDisplayDirection = comboDirNonUniform.SelectedIndex;
            }
            else if (radioContours.Checked)
            {
                Shell.LoadDisplayMode = 2;
                Shell.LoadDisplayDirection = comboDirContour.SelectedIndex;
            }
            else
            {
                Shell.LoadDisplayMode = 0;
                // The uniform branch also covers any state where neither non-uniform nor contours
                // is checked.
                Shell.LoadDisplayDirection = comboDirUniform.SelectedIndex;
            }

            // These are saved in every non-temperature mode, even though the include boxes are
            // only editable in contour mode.
            Shell.LoadDisplayIncludeUniform = checkIncludeUniform.Checked ? 1 : 0;
            Shell.LoadDisplayIncludeNonUniform = checkIncludeNonUniform.Checked ? 1 : 0;
            Shell.LoadDisplayAs3DShape = checkShow3D.Checked ? 1 : 0;

            // Runs only after every Shell display field above has been set.
            DocumentViewService.CommitLoadDisplayStateToFocusedSession();
            DocumentViewService.RedrawActiveViewsForLoadDisplay();
        }

        /// <summary>
        /// Releases components when disposing, then lets Form dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and wires the Load, combo and button handlers. The
        /// radio handlers are attached in the constructor instead. Suspending layout on both group
        /// boxes and on the form keeps them from re-laying out on every property set. The designer
        /// defaults, such as checked include boxes and an unchecked 3D box, are all replaced in
        /// Load from the saved values.
        /// </summary>
        private void InitializeComponent()
        {
            button3 = new Button();
            groupBoxPattern = new GroupBox();
            label1 = new Label();
            comboBox1 = new ComboBox();
            button2 = new Button();
            button1 = new Button();
            groupBoxType = new GroupBox();
            radioUniform = new RadioButton();
            radioTemperature = new RadioButton();
            radioWind = new RadioButton();
            radioNonUniform = new RadioButton();
            radioContours = new RadioButton();
            labelDirUniform = new Label();
            comboDirUniform = new ComboBox();
            labelDirNonUniform = new Label();
            comboDirNonUniform = new ComboBox();
            labelDirContour = new Label();
            comboDirContour = new ComboBox();
            checkIncludeUniform = new CheckBox();
            checkIncludeNonUniform = new CheckBox();
            checkShow3D = new CheckBox();
            groupBoxPattern.SuspendLayout();
            groupBoxType.SuspendLayout();
            SuspendLayout();
            // Pattern
            groupBoxPattern.Controls.Add(label1);
            groupBoxPattern.Controls.Add(comboBox1);
            groupBoxPattern.Location = new Point(12, 12);
            groupBoxPattern.Name = "groupBoxPattern";
            groupBoxPattern.Size = new Size(360, 56);
            groupBoxPattern.TabIndex = 0;
            groupBoxPattern.TabStop = false;
            label1.AutoSize = true;
            label1.Location = new Point(10, 24);
            label1.Name = "label1";
            label1.Size = new Size(69, 13);
            label1.Text = "Load Pattern";
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Location = new Point(100, 21);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(240, 21);
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            // Load Type
            groupBoxType.Controls.Add(radioUniform);
            groupBoxType.Controls.Add(labelDirUniform);
            groupBoxType.Controls.Add(comboDirUniform);
            groupBoxType.Controls.Add(radioTemperature);
            groupBoxType.Controls.Add(radioWind);
            groupBoxType.Controls.Add(radioNonUniform);
            groupBoxType.Controls.Add(labelDirNonUniform);
            groupBoxType.Controls.Add(comboDirNonUniform);
            groupBoxType.Controls.Add(radioContours);
            groupBoxType.Controls.Add(labelDirContour);
            groupBoxType.Controls.Add(comboDirContour);
            groupBoxType.Controls.Add(checkIncludeUniform);
            groupBoxType.Controls.Add(checkIncludeNonUniform);
            groupBoxType.Controls.Add(checkShow3D);
            groupBoxType.Location = new Point(12, 74);
            groupBoxType.Name = "groupBoxType";
            groupBoxType.Size = new Size(360, 310);
            groupBoxType.TabIndex = 1;
            groupBoxType.TabStop = false;
            groupBoxType.Text = "Load Type";
            radioUniform.AutoSize = true;
            radioUniform.Checked = true;
            radioUniform.Location = new Point(12, 22);
            radioUniform.Name = "radioUniform";
            radioUniform.Size = new Size(130, 17);
            radioUniform.TabStop = true;
            radioUniform.Text = "Uniform Load Values";
            labelDirUniform.AutoSize = true;
            labelDirUniform.Location = new Point(36, 48);
            labelDirUniform.Name = "labelDirUniform";
            labelDirUniform.Size = new Size(49, 13);
            labelDirUniform.Text = "Direction";
            comboDirUniform.DropDownStyle = ComboBoxStyle.DropDownList;
            comboDirUniform.Items.AddRange(new object[] { "Local-1", "Local-2", "Local-3", "Global-X", "Global-Y", "Gravity" });
            comboDirUniform.Location = new Point(100, 45);
            comboDirUniform.Name = "comboDirUniform";
            comboDirUniform.Size = new Size(120, 21);
            radioTemperature.AutoSize = true;
            radioTemperature.Location = new Point(12, 78);
            radioTemperature.Name = "radioTemperature";
            radioTemperature.Size = new Size(120, 17);
            radioTemperature.Text = "Temperature Values";
            radioTemperature.UseVisualStyleBackColor = true;
            radioWind.AutoSize = true;
            radioWind.Enabled = false;
            radioWind.Location = new Point(12, 101);
            radioWind.Name = "radioWind";
            radioWind.Size = new Size(95, 17);
            radioWind.Text = "Wind Pressure";
            radioNonUniform.AutoSize = true;
            radioNonUniform.Location = new Point(12, 124);
            radioNonUniform.Name = "radioNonUniform";
            radioNonUniform.Size = new Size(105, 17);
            radioNonUniform.Text = "Non-Uniform Load";
            labelDirNonUniform.AutoSize = true;
            labelDirNonUniform.Location = new Point(36, 150);
            labelDirNonUniform.Name = "labelDirNonUniform";
            labelDirNonUniform.Size = new Size(49, 13);
            labelDirNonUniform.Text = "Direction";
            comboDirNonUniform.DropDownStyle = ComboBoxStyle.DropDownList;
            comboDirNonUniform.Items.AddRange(new object[] { "Local-1", "Local-2", "Local-3", "Global-X", "Global-Y", "Gravity" });
            comboDirNonUniform.Location = new Point(100, 147);
            comboDirNonUniform.Name = "comboDirNonUniform";
            comboDirNonUniform.Size = new Size(120, 21);
            radioContours.AutoSize = true;
            radioContours.Location = new Point(12, 180);
            radioContours.Name = "radioContours";
            radioContours.Size = new Size(230, 17);
            radioContours.Text = "Show Contours in Plan View for Floor";
            labelDirContour.AutoSize = true;
            labelDirContour.Location = new Point(36, 206);
            labelDirContour.Name = "labelDirContour";
            labelDirContour.Size = new Size(49, 13);
            labelDirContour.Text = "Direction";
            comboDirContour.DropDownStyle = ComboBoxStyle.DropDownList;
            comboDirContour.Items.AddRange(new object[] { "Local-1", "Local-2", "Local-3", "Global-X", "Global-Y", "Gravity" });
            comboDirContour.Location = new Point(100, 203);
            comboDirContour.Name = "comboDirContour";
            comboDirContour.Size = new Size(120, 21);
            checkIncludeUniform.AutoSize = true;
            checkIncludeUniform.Checked = true;
            checkIncludeUniform.CheckState = CheckState.Checked;
            checkIncludeUniform.Location = new Point(36, 228);
            checkIncludeUniform.Name = "checkIncludeUniform";
            checkIncludeUniform.Size = new Size(180, 17);
            checkIncludeUniform.Text = "Include Uniform Load Assignment";
            checkIncludeNonUniform.AutoSize = true;
            checkIncludeNonUniform.Checked = true;
            checkIncludeNonUniform.CheckState = CheckState.Checked;
            checkIncludeNonUniform.Location = new Point(36, 248);
            checkIncludeNonUniform.Name = "checkIncludeNonUniform";
            checkIncludeNonUniform.Size = new Size(205, 17);
            checkIncludeNonUniform.Text = "Include Non-Uniform Load Assignment";
            checkShow3D.AutoSize = true;
            checkShow3D.Location = new Point(12, 278);
            checkShow3D.Name = "checkShow3D";
            checkShow3D.Size = new Size(320, 17);
            checkShow3D.Text = "Show load as 3D shape (extruded) in OpenGL window";
            // Buttons
            button1.Location = new Point(117, 400);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.Text = "OK";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            button2.Location = new Point(198, 400);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.Text = "Close";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            button3.Location = new Point(279, 400);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.Text = "Apply";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);
            // Form
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 440);
            Controls.Add(button3);
            Controls.Add(groupBoxType);
            Controls.Add(groupBoxPattern);
            Controls.Add(button2);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            Name = "ShowShellLoadsForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Show Shell Loads";
            Load += new EventHandler(ShowShellLoadsForm_Load);
            groupBoxPattern.ResumeLayout(false);
            groupBoxPattern.PerformLayout();
            groupBoxType.ResumeLayout(false);
            groupBoxType.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
