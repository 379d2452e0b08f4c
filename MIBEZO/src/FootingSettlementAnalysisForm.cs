/*
 * Loads the settlement options held in the static fields of forFootingDesigner into checkboxes and
 * spinners, then lets the user check readiness, view text reports and save on OK. To validate, it
 * briefly writes unsaved checkbox values into those shared static fields, calls
 * ValidateSettlementSetup, and puts the stored values back. The Load handler must finish its steps
 * in order: defaults, control values, OK lock from Myglobals.IfAnalysis, captions, enabled states,
 * and lastly the status and results refresh. OK writes every option first, then checks it, and
 * rolls all eleven values back if the check stops the save. Myglobals.TheLanguage picks the text
 * of each caption and message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// This dialog edits the static settlement settings held in forFootingDesigner. Only OK writes
    /// them, while Cancel closes without saving.
    /// </summary>
    public class FootingSettlementAnalysisForm : Form
    {
        /// <summary>
        /// Mirrors DoFootingAnalyse. Its on-screen state is also what wantAnalysis in the OK
        /// handler and the swapped validation read.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox1;

        /// <summary>
        /// Cancel button. Its handler only closes the dialog.
        /// </summary>
        private System.Windows.Forms.Button button2;

        /// <summary>
        /// OK button. Load disables it when Myglobals.IfAnalysis is 1, and both editor-update
        /// methods read its Enabled state to lock the spinners.
        /// </summary>
        private System.Windows.Forms.Button button1;

        /// <summary>
        /// Mirrors IterativeFootingAnalyse. Its CheckedChanged handler re-evaluates the cycle and
        /// tolerance editors.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox2;

        /// <summary>
        /// Mirrors CaculateSi, and it is one of the three flags swapped in for validation.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox3;

        /// <summary>
        /// Mirrors CaculateSc, and it is also swapped in for validation.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox4;

        /// <summary>
        /// Mirrors CaculateScSiByOrder. It is never swapped in, so readiness checks see the stored
        /// value rather than this box.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox5;

        /// <summary>
        /// Mirrors IncludeInDynamic. Like checkBox5, only OK writes it.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox6;

        /// <summary>
        /// Mirrors ApplySettlementCap. Its CheckedChanged handler re-evaluates the cap editor.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxCap;

        /// <summary>
        /// Shows the readiness summary, coloured green, orange or red by
        /// RefreshReadinessAndResults.
        /// </summary>
        private System.Windows.Forms.Label labelStatus;

        /// <summary>
        /// Shows the last stored run's cycles, max change and differential, or stays empty when no
        /// results are stored.
        /// </summary>
        private System.Windows.Forms.Label labelConvergence;

        private System.Windows.Forms.Label labelMaxCycles;

        private System.Windows.Forms.Label labelTol;

        private System.Windows.Forms.Label labelCap;

        private System.Windows.Forms.Label labelDiff;

        /// <summary>
        /// Holds SettlementMaxCycles. OK stores its value as an int.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numMaxCycles;

        /// <summary>
        /// Holds SettlementTolMm with three decimal places.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numTolMm;

        /// <summary>
        /// Holds CapSettlementMm, editable only while the cap box is checked and OK is enabled.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numCapMm;

        /// <summary>
        /// Holds WarnDifferentialMm. Neither editor-update method touches it or labelDiff, so both
        /// stay enabled even when OK is disabled.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numDiffWarnMm;

        /// <summary>
        /// Opens the readiness check list.
        /// </summary>
        private System.Windows.Forms.Button button3;

        /// <summary>
        /// Shows the text from FormatSettlementReport.
        /// </summary>
        private System.Windows.Forms.Button button4;

        private System.Windows.Forms.Button button5;

        private System.Windows.Forms.Button button6;

        /// <summary>
        /// Runs RunSettlementSmokeTests and shows its output.
        /// </summary>
        private System.Windows.Forms.Button button7;

        private System.Windows.Forms.GroupBox groupResults;

        /// <summary>
        /// Read-only grid that RefreshReadinessAndResults fills with one row per footing from the
        /// last stored run.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewResults;

        private System.Windows.Forms.DataGridViewTextBoxColumn colFooting;
        private System.Windows.Forms.DataGridViewTextBoxColumn colJoint;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSi;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSc;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTotal;
        private System.Windows.Forms.DataGridViewTextBoxColumn colQmax;

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose skips disposing it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the controls with their designer defaults. Stored settings are loaded later
        /// by the Load handler.
        /// </summary>
        public FootingSettlementAnalysisForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent wires this to Load, so it runs before the dialog is first shown and
        /// overwrites the designer's starting values.
        /// </summary>
        private void FootingSettlementAnalysisForm_Load(object sender, EventArgs e)
        {
            // This is called before the fields are read, so the controls show whatever defaults it
            // fills in.
            forFootingDesigner.EnsureSettlementDefaults();

            // Only a stored value of exactly 1 checks a box. Any other value leaves the designer's
            // unchecked state, and pressing OK would then save it as 0.
            if (forFootingDesigner.DoFootingAnalyse == 1)
                checkBox1.Checked = true;
            // Checking this box fires checkBox2_CheckedChanged now, before button1 may be disabled
            // below. The explicit UpdateIterativeEditorsEnabled call afterwards sets the final
            // enabled state.
            if (forFootingDesigner.IterativeFootingAnalyse == 1)
                checkBox2.Checked = true;
            if (forFootingDesigner.CaculateSi == 1)
                checkBox3.Checked = true;
            if (forFootingDesigner.CaculateSc == 1)
                checkBox4.Checked = true;
            if (forFootingDesigner.CaculateScSiByOrder == 1)
                checkBox5.Checked = true;
            if (forFootingDesigner.IncludeInDynamic == 1)
                checkBox6.Checked = true;
            if (forFootingDesigner.ApplySettlementCap == 1)
                checkBoxCap.Checked = true;

            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // stored values are clamped first. For example, a stored 30 cycles shows as 20 and is
            // saved as 20 if OK is pressed. Ranges are cycles 1–20, tolerance 0.001–50, cap 1–500
            // and differential warning 0–500.
            numMaxCycles.Value = ClampDecimal(forFootingDesigner.SettlementMaxCycles,
                numMaxCycles.Minimum, numMaxCycles.Maximum);
            // The double is cast to decimal before clamping, so a NaN, infinite or out-of-range
            // stored value throws OverflowException here rather than being clamped.
            numTolMm.Value = ClampDecimal((decimal)forFootingDesigner.SettlementTolMm,
                numTolMm.Minimum, numTolMm.Maximum);
            numCapMm.Value = ClampDecimal((decimal)forFootingDesigner.CapSettlementMm,
                numCapMm.Minimum, numCapMm.Maximum);
            numDiffWarnMm.Value = ClampDecimal((decimal)forFootingDesigner.WarnDifferentialMm,
                numDiffWarnMm.Minimum, numDiffWarnMm.Maximum);

            // This must come before UpdateIterativeEditorsEnabled and UpdateCapEditorsEnabled,
            // which read button1.Enabled to decide whether the spinners can be edited.
            if (Myglobals.IfAnalysis == 1)
                button1.Enabled = false;

            // Captions are set before RefreshReadinessAndResults, which writes its own
            // language-specific status text and does not depend on them.
            ApplyLanguage();
            UpdateIterativeEditorsEnabled();
            UpdateCapEditorsEnabled();
            // This runs last because it validates against the checkbox states set above.
            RefreshReadinessAndResults();
        }

        /// <summary>
        /// The lower bound is tested first, so if min exceeds max the result is min. For example,
        /// with bounds 1 and 20, values 0, 7 and 25 give 1, 7 and 20.
        /// </summary>
        private static decimal ClampDecimal(decimal v, decimal min, decimal max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }

        /// <summary>
        /// Languages 1 and 2 replace every caption. Any other value keeps the designer's English
        /// text and resets only the captions listed in the last branch.
        /// </summary>
        private void ApplyLanguage()
        {
            if (Myglobals.TheLanguage == 1)
            {
                // The form title set here is also the caption of every message box, because each
                // handler passes this.Text.
                this.Text = "تحليل هبوط الأساسات";
                checkBox1.Text = "إجراء تحليل هبوط الأساسات";
                checkBox2.Text = "تكراري";
                checkBox3.Text = "حساب Si";
                checkBox4.Text = "حساب Sc";
                checkBox5.Text = "الحساب بالترتيب (Si ثم Sc)";
                checkBox6.Text = "تضمين في الديناميكي";
                checkBoxCap.Text = "سقف الهبوط";
                labelMaxCycles.Text = "أقصى دورات:";
                labelTol.Text = "سماحية (مم):";
                labelCap.Text = "السقف (مم):";
                labelDiff.Text = "تنبيه تفاضلي (مم):";
                button1.Text = "موافق";
                button2.Text = "إلغاء";
                button3.Text = "فحص الجاهزية";
                button4.Text = "عرض التقرير";
                button5.Text = "الافتراضات";
                button6.Text = "الحدود";
                button7.Text = "اختبار";
                groupResults.Text = "نتائج آخر تحليل (مم)";
                colFooting.HeaderText = "قاعدة";
                colJoint.HeaderText = "مفصل";
                colSi.HeaderText = "Si";
                colSc.HeaderText = "Sc";
                colTotal.HeaderText = "المجموع";
                colQmax.HeaderText = "qMax";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                this.Text = "Анализ осадки фундаментов";
                checkBox1.Text = "Выполнить анализ осадки фундаментов";
                checkBox2.Text = "Итерационный";
                checkBox3.Text = "Рассчитать Si";
                checkBox4.Text = "Рассчитать Sc";
                checkBox5.Text = "По порядку (Si затем Sc)";
                checkBox6.Text = "Включать в динамический";
                checkBoxCap.Text = "Ограничить осадку";
                labelMaxCycles.Text = "Макс. циклов:";
                labelTol.Text = "Допуск (мм):";
                labelCap.Text = "Предел (мм):";
                labelDiff.Text = "Предупр. разн. (мм):";
                button1.Text = "ОК";
                button2.Text = "Отмена";
                button3.Text = "Проверка";
                button4.Text = "Отчёт";
                button5.Text = "Допущения";
                button6.Text = "Пределы";
                button7.Text = "Тест";
                groupResults.Text = "Последние результаты (мм)";
                colFooting.HeaderText = "Фунд.";
                colJoint.HeaderText = "Узел";
                colSi.HeaderText = "Si";
                colSc.HeaderText = "Sc";
                colTotal.HeaderText = "Сумма";
                colQmax.HeaderText = "qMax";
            }
            else
            {
                // Each caption in this branch equals the one InitializeComponent sets, so on the
                // first Load this branch leaves the English dialog looking as built.
                checkBox5.Text = "By Order (Si then Sc)";
                checkBoxCap.Text = "Cap settlement";
                labelMaxCycles.Text = "Max cycles:";
                labelTol.Text = "Tol (mm):";
                labelCap.Text = "Cap (mm):";
                labelDiff.Text = "Diff warn (mm):";
                button3.Text = "Check readiness";
                button4.Text = "Show report";
                button5.Text = "Assumptions";
                button6.Text = "Limits";
                button7.Text = "Smoke test";
                groupResults.Text = "Last analysis results (mm)";
            }
        }

        /// <summary>
        /// Toggling Iterative re-evaluates which iteration editors can be used.
        /// </summary>
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            UpdateIterativeEditorsEnabled();
        }

        /// <summary>
        /// Toggling the cap re-evaluates whether the cap value can be edited.
        /// </summary>
        private void checkBoxCap_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCapEditorsEnabled();
        }

        /// <summary>
        /// Labels follow the checkbox alone, while spinners also need OK enabled. When OK is
        /// disabled the labels still show which options are on, but the values cannot be edited.
        /// </summary>
        private void UpdateIterativeEditorsEnabled()
        {
            // For example, with Iterative checked and OK disabled, the two labels are enabled but
            // both spinners are greyed out.
            bool enabled = checkBox2.Checked;
            numMaxCycles.Enabled = enabled && button1.Enabled;
            numTolMm.Enabled = enabled && button1.Enabled;
            labelMaxCycles.Enabled = enabled;
            labelTol.Enabled = enabled;
        }

        private void UpdateCapEditorsEnabled()
        {
            // Like the iterative editors, the cap value is editable only when both the checkbox
            // and the OK button are enabled.
            numCapMm.Enabled = checkBoxCap.Checked && button1.Enabled;
            // The label follows the checkbox alone, so it still shows the cap as on when OK is
            // locked.
            labelCap.Enabled = checkBoxCap.Checked;
        }

        /// <summary>
        /// Called at the end of Load and after each readiness check. Checkbox changes do not call
        /// it, so the status can lag behind unsaved ticks until the user presses Check readiness.
        /// </summary>
        private void RefreshReadinessAndResults()
        {
            // New lists each call, so the counts below reflect only this validation and never
            // accumulate across refreshes.
            List<string> errors = new List<string>();
            List<string> warnings = new List<string>();
            // Validation reads the stored flags, so the three values from unsaved checkboxes are
            // swapped in and put back in the finally block. The saved settings come out unchanged
            // even if validation throws. Iterative, cap and the numeric options are not swapped,
            // so validation sees their saved values, not the dialog's.
            int oldA = forFootingDesigner.DoFootingAnalyse;
            int oldSi = forFootingDesigner.CaculateSi;
            int oldSc = forFootingDesigner.CaculateSc;
            try
            {
                forFootingDesigner.DoFootingAnalyse = checkBox1.Checked ? 1 : 0;
                forFootingDesigner.CaculateSi = checkBox3.Checked ? 1 : 0;
                forFootingDesigner.CaculateSc = checkBox4.Checked ? 1 : 0;
                // While this call runs, the shared static fields hold the dialog's unsaved values.
                // Any other code reading them during the call would see those values.
                forFootingDesigner.ValidateSettlementSetup(errors, warnings);
            }
            finally
            {
                forFootingDesigner.DoFootingAnalyse = oldA;
                forFootingDesigner.CaculateSi = oldSi;
                forFootingDesigner.CaculateSc = oldSc;
            }

            // Any error makes the status red whatever the warning count. Warnings alone make it
            // orange, and green needs both lists empty.
            if (errors.Count == 0 && warnings.Count == 0)
            {
                labelStatus.ForeColor = System.Drawing.Color.DarkGreen;
                if (Myglobals.TheLanguage == 1)
                    labelStatus.Text = "الجاهزية: جاهز للتحليل.";
                else if (Myglobals.TheLanguage == 2)
                    labelStatus.Text = "Готовность: готов к анализу.";
                else
                    labelStatus.Text = "Readiness: ready for analysis.";
            }
            else if (errors.Count > 0)
            {
                labelStatus.ForeColor = System.Drawing.Color.DarkRed;
                if (Myglobals.TheLanguage == 1)
                    labelStatus.Text = "الجاهزية: " + errors.Count + " خطأ، " + warnings.Count + " تنبيه. اضغط فحص الجاهزية.";
                else if (Myglobals.TheLanguage == 2)
                    labelStatus.Text = "Готовность: ошибок " + errors.Count + ", предупреждений " + warnings.Count + ".";
                else
                    labelStatus.Text = "Readiness: " + errors.Count + " error(s), " + warnings.Count + " warning(s). Click Check readiness.";
            }
            else
            {
                labelStatus.ForeColor = System.Drawing.Color.DarkOrange;
                if (Myglobals.TheLanguage == 1)
                    labelStatus.Text = "الجاهزية: " + warnings.Count + " تنبيه. يمكن المتابعة بحذر.";
                else if (Myglobals.TheLanguage == 2)
                    labelStatus.Text = "Готовность: предупреждений " + warnings.Count + ".";
                else
                    labelStatus.Text = "Readiness: " + warnings.Count + " warning(s). You may continue carefully.";
            }

            // Convergence text appears only after a stored run with at least one result. Otherwise
            // the label is cleared.
            if (forFootingDesigner.LastSettlementResultCount > 0)
            {
                string diffText;
                if (Myglobals.TheLanguage == 1)
                {
                    // The format "0.###" shows at most three decimals and drops trailing zeros.
                    // For example, 12.34567 becomes 12.346 and 5.0 becomes 5, with the decimal
                    // separator taken from the current culture.
                    diffText = string.Format("تفاضلي={0:0.###} مم", forFootingDesigner.LastDifferentialMm);
                    if (forFootingDesigner.LastDifferentialWarned == 1)
                        diffText += " [تنبيه]";
                    labelConvergence.Text = string.Format("تقارب: دورات={0}، max|Δ|={1:0.###}، {2}={3}، {4}",
                        forFootingDesigner.LastSettlementCycles,
                        forFootingDesigner.LastSettlementMaxDeltaMm,
                        "تقارب",
                        forFootingDesigner.LastSettlementConverged == 1 ? "نعم" : "لا",
                        diffText);
                }
                else if (Myglobals.TheLanguage == 2)
                {
                    diffText = string.Format("разн.={0:0.###} мм", forFootingDesigner.LastDifferentialMm);
                    if (forFootingDesigner.LastDifferentialWarned == 1)
                        diffText += " [!]";
                    labelConvergence.Text = string.Format("Сходимость: циклы={0}, max|Δ|={1:0.###}, OK={2}, {3}",
                        forFootingDesigner.LastSettlementCycles,
                        forFootingDesigner.LastSettlementMaxDeltaMm,
                        forFootingDesigner.LastSettlementConverged == 1 ? "да" : "нет",
                        diffText);
                }
                else
                {
                    diffText = string.Format("diff={0:0.###} mm", forFootingDesigner.LastDifferentialMm);
                    if (forFootingDesigner.LastDifferentialWarned == 1)
                        diffText += " [WARN]";
                    labelConvergence.Text = string.Format("Last run: cycles={0}, max|Δ|={1:0.###} mm, converged={2}, {3}",
                        forFootingDesigner.LastSettlementCycles,
                        forFootingDesigner.LastSettlementMaxDeltaMm,
                        forFootingDesigner.LastSettlementConverged == 1 ? "yes" : "no",
                        diffText);
                }
                // Orange means the last run either did not converge or raised the differential
                // warning.
                labelConvergence.ForeColor = (forFootingDesigner.LastSettlementConverged == 1 && forFootingDesigner.LastDifferentialWarned == 0)
                    ? System.Drawing.Color.DarkGreen
                    : System.Drawing.Color.DarkOrange;
            }
            else
            {
                labelConvergence.Text = "";
            }

            // Footings are numbered from 1 to n inclusive, so every result array needs at least
            // n+1 entries and index 0 is never shown. LastSc and LastSettlementMm are indexed
            // without a length check. They must be at least as long as LastSi.
            dataGridViewResults.Rows.Clear();
            // For example, with n = 3 the loop reads indices 1, 2 and 3, so each result array must
            // hold at least four entries.
            int n = forFootingDesigner.LastSettlementResultCount;
            // A null LastSi leaves the grid empty even when n is positive, while the convergence
            // line above can still be filled.
            if (n > 0 && forFootingDesigner.LastSi != null)
            {
                for (int i = 1; i <= n; i++)
                {
                    // Joint and qMax fall back to 0 when their arrays are null or too short for
                    // this footing.
                    int jt = forFootingDesigner.JointInFooting != null && i < forFootingDesigner.JointInFooting.Length
                        ? forFootingDesigner.JointInFooting[i]
                        : 0;
                    double q = forFootingDesigner.LastQmax != null && i < forFootingDesigner.LastQmax.Length
                        ? forFootingDesigner.LastQmax[i]
                        : 0;
                    // The footing number and joint are added as ints, while the four measured
                    // values are added as pre-formatted strings. All six columns are text box
                    // columns.
                    dataGridViewResults.Rows.Add(
                        i,
                        jt,
                        forFootingDesigner.LastSi[i].ToString("0.###"),
                        forFootingDesigner.LastSc[i].ToString("0.###"),
                        forFootingDesigner.LastSettlementMm[i].ToString("0.###"),
                        q.ToString("0.###"));
                }
            }
        }

        /// <summary>
        /// This runs the same swapped-flag validation as RefreshReadinessAndResults and lists every
        /// message. The icon follows the worst severity found. The status label is refreshed
        /// afterwards so it agrees with the list just shown.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            // These lists start empty for each click, so the box lists only this check's messages.
            List<string> errors = new List<string>();
            List<string> warnings = new List<string>();
            int oldA = forFootingDesigner.DoFootingAnalyse;
            int oldSi = forFootingDesigner.CaculateSi;
            int oldSc = forFootingDesigner.CaculateSc;
            try
            {
                forFootingDesigner.DoFootingAnalyse = checkBox1.Checked ? 1 : 0;
                forFootingDesigner.CaculateSi = checkBox3.Checked ? 1 : 0;
                forFootingDesigner.CaculateSc = checkBox4.Checked ? 1 : 0;
                forFootingDesigner.ValidateSettlementSetup(errors, warnings);
            }
            finally
            {
                forFootingDesigner.DoFootingAnalyse = oldA;
                forFootingDesigner.CaculateSi = oldSi;
                forFootingDesigner.CaculateSc = oldSc;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (Myglobals.TheLanguage == 1)
                sb.AppendLine("فحص جاهزية تحليل هبوط الأساسات");
            else if (Myglobals.TheLanguage == 2)
                sb.AppendLine("Проверка готовности анализа осадки");
            else
                sb.AppendLine("Footing settlement readiness check");
            // A blank line separates the heading from the first section. Another one after the
            // errors separates them from the warnings.
            sb.AppendLine();
            if (errors.Count == 0 && warnings.Count == 0)
            {
                if (Myglobals.TheLanguage == 1)
                    sb.AppendLine("لا توجد مشاكل. النموذج جاهز.");
                else if (Myglobals.TheLanguage == 2)
                    sb.AppendLine("Проблем нет. Модель готова.");
                else
                    sb.AppendLine("No issues. Model is ready.");
            }
            else
            {
                if (errors.Count > 0)
                {
                    if (Myglobals.TheLanguage == 1)
                        sb.AppendLine("أخطاء:");
                    else if (Myglobals.TheLanguage == 2)
                        sb.AppendLine("Ошибки:");
                    else
                        sb.AppendLine("Errors:");
                    foreach (string e1 in errors)
                        sb.AppendLine("• " + e1);
                    sb.AppendLine();
                }
                if (warnings.Count > 0)
                {
                    if (Myglobals.TheLanguage == 1)
                        sb.AppendLine("تنبيهات:");
                    else if (Myglobals.TheLanguage == 2)
                        sb.AppendLine("Предупреждения:");
                    else
                        sb.AppendLine("Warnings:");
                    foreach (string w1 in warnings)
                        sb.AppendLine("• " + w1);
                }
            }
            // The icon follows the worst case found: one error gives Error whatever the warnings,
            // zero errors with two warnings gives Warning, and none of either gives Information.
            MessageBox.Show(this, sb.ToString(), this.Text, MessageBoxButtons.OK,
                errors.Count > 0 ? MessageBoxIcon.Error : (warnings.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information));
            // Refreshing after the box closes makes the status label match the counts just listed.
            RefreshReadinessAndResults();
        }

        /// <summary>
        /// The report text comes entirely from forFootingDesigner and is shown as is.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, forFootingDesigner.FormatSettlementReport(), this.Text,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows GetAssumptionsText as given, with an information icon.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, forFootingDesigner.GetAssumptionsText(), this.Text,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows GetMarketLimitsText as given, with an information icon.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, forFootingDesigner.GetMarketLimitsText(), this.Text,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void button7_Click(object sender, EventArgs e)
        {
            // The text is shown unchanged, and only its content decides the icon below.
            string result = forFootingDesigner.RunSettlementSmokeTests();
            // Failure is detected by a case-insensitive "FAIL" anywhere in the text, so words such
            // as "failed" also switch the icon to a warning.
            bool failed = result.IndexOf("FAIL", StringComparison.OrdinalIgnoreCase) >= 0;
            MessageBox.Show(this, result, this.Text, MessageBoxButtons.OK,
                failed ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// Cancel writes nothing. Settings change only through the OK handler.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every setting is written to forFootingDesigner before any check runs. An early return
        /// for missing Si/Sc, validation errors or a declined warning puts the previous values
        /// back while the dialog stays open. Only the Close at the end dismisses it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // This is captured before the flags are cleared, although checkBox1 itself is not
            // changed by the clearing.
            bool wantAnalysis = checkBox1.Checked;

            // All eleven settings are snapshot before anything is written, so restore can return
            // every one of them to its earlier value.
            var prevA = forFootingDesigner.DoFootingAnalyse;
            var prevIter = forFootingDesigner.IterativeFootingAnalyse;
            var prevSi = forFootingDesigner.CaculateSi;
            var prevSc = forFootingDesigner.CaculateSc;
            var prevOrder = forFootingDesigner.CaculateScSiByOrder;
            var prevDyn = forFootingDesigner.IncludeInDynamic;
            var prevCap = forFootingDesigner.ApplySettlementCap;
            var prevCycles = forFootingDesigner.SettlementMaxCycles;
            var prevTol = forFootingDesigner.SettlementTolMm;
            var prevCapMm = forFootingDesigner.CapSettlementMm;
            var prevDiff = forFootingDesigner.WarnDifferentialMm;
            // Each early return calls this closure over the snapshot locals. The successful path
            // never calls it, so the new values stay written.
            Action restore = delegate
            {
                forFootingDesigner.DoFootingAnalyse = prevA;
                forFootingDesigner.IterativeFootingAnalyse = prevIter;
                forFootingDesigner.CaculateSi = prevSi;
                forFootingDesigner.CaculateSc = prevSc;
                forFootingDesigner.CaculateScSiByOrder = prevOrder;
                forFootingDesigner.IncludeInDynamic = prevDyn;
                forFootingDesigner.ApplySettlementCap = prevCap;
                forFootingDesigner.SettlementMaxCycles = prevCycles;
                forFootingDesigner.SettlementTolMm = prevTol;
                forFootingDesigner.CapSettlementMm = prevCapMm;
                forFootingDesigner.WarnDifferentialMm = prevDiff;
            };

            // All flags are cleared first so each ends up exactly 0 or 1, whatever value it held
            // before.
            forFootingDesigner.DoFootingAnalyse = 0;
            forFootingDesigner.IterativeFootingAnalyse = 0;
            forFootingDesigner.CaculateSi = 0;
            forFootingDesigner.CaculateSc = 0;
            forFootingDesigner.CaculateScSiByOrder = 0;
            forFootingDesigner.IncludeInDynamic = 0;
            forFootingDesigner.ApplySettlementCap = 0;

            if (checkBox1.Checked)
                forFootingDesigner.DoFootingAnalyse = 1;
            if (checkBox2.Checked)
                forFootingDesigner.IterativeFootingAnalyse = 1;
            if (checkBox3.Checked)
                forFootingDesigner.CaculateSi = 1;
            if (checkBox4.Checked)
                forFootingDesigner.CaculateSc = 1;
            if (checkBox5.Checked)
                forFootingDesigner.CaculateScSiByOrder = 1;
            if (checkBox6.Checked)
                forFootingDesigner.IncludeInDynamic = 1;
            if (checkBoxCap.Checked)
                forFootingDesigner.ApplySettlementCap = 1;

            // The spinner values are saved even when their editors are disabled, so an unchecked
            // cap or iteration still keeps its number.
            forFootingDesigner.SettlementMaxCycles = (int)numMaxCycles.Value;
            // The decimal spinner values become doubles. For example, a tolerance of 0.001 is
            // stored as the nearest double to 0.001.
            forFootingDesigner.SettlementTolMm = (double)numTolMm.Value;
            forFootingDesigner.CapSettlementMm = (double)numCapMm.Value;
            forFootingDesigner.WarnDifferentialMm = (double)numDiffWarnMm.Value;

            // EnsureSettlementDefaults runs after the dialog values are written. The Si/Sc check
            // below reads the stored flags, so it sees whatever this call leaves.
            forFootingDesigner.EnsureSettlementDefaults();

            // With analysis unchecked, the settings stay written and the dialog closes with no
            // Si/Sc or validation check at all.
            if (wantAnalysis)
            {
                // At least one of Si or Sc must be on for analysis. With both off the dialog stays
                // open.
                if (forFootingDesigner.CaculateSi != 1 && forFootingDesigner.CaculateSc != 1)
                {
                    string reqMsg;
                    if (Myglobals.TheLanguage == 1)
                        reqMsg = "فعّل حساب Si و/أو Sc قبل تشغيل تحليل الهبوط.";
                    else if (Myglobals.TheLanguage == 2)
                        reqMsg = "Включите расчёт Si и/или Sc.";
                    else
                        reqMsg = "Enable Si and/or Sc before running settlement analysis.";
                    // The warning box comes first, and only then are the earlier settings put
                    // back, so the spinners and checkboxes keep the user's choices for another
                    // try.
                    MessageBox.Show(this, reqMsg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    restore();
                    return;
                }

                List<string> errors = new List<string>();
                List<string> warnings = new List<string>();
                // Here validation sees every option the dialog just wrote, including iteration,
                // cap and numeric values. This can differ from the status label, where only three
                // flags were swapped in.
                forFootingDesigner.ValidateSettlementSetup(errors, warnings);
                if (errors.Count > 0)
                {
                    System.Text.StringBuilder msb = new System.Text.StringBuilder();
                    if (Myglobals.TheLanguage == 1)
                        msb.AppendLine("لا يمكن تفعيل التحليل بسبب أخطاء:");
                    else if (Myglobals.TheLanguage == 2)
                        msb.AppendLine("Нельзя включить анализ из-за ошибок:");
                    else
                        msb.AppendLine("Cannot enable analysis due to errors:");
                    foreach (string err in errors)
                        msb.AppendLine("• " + err);
                    // Errors cannot be overridden. After the box closes, every setting returns to
                    // its snapshot and OK can be pressed again.
                    MessageBox.Show(this, msb.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    restore();
                    return;
                }
                if (warnings.Count > 0)
                {
                    System.Text.StringBuilder wsb = new System.Text.StringBuilder();
                    if (Myglobals.TheLanguage == 1)
                    {
                        wsb.AppendLine("تنبيهات قبل التفعيل:");
                        foreach (string warn in warnings)
                            wsb.AppendLine("• " + warn);
                        wsb.AppendLine();
                        wsb.Append("هل تريد المتابعة؟");
                    }
                    else if (Myglobals.TheLanguage == 2)
                    {
                        wsb.AppendLine("Предупреждения:");
                        foreach (string warn in warnings)
                            wsb.AppendLine("• " + warn);
                        wsb.AppendLine();
                        wsb.Append("Продолжить?");
                    }
                    else
                    {
                        wsb.AppendLine("Warnings before enabling:");
                        foreach (string warn in warnings)
                            wsb.AppendLine("• " + warn);
                        wsb.AppendLine();
                        wsb.Append("Continue anyway?");
                    }
                    // Unlike errors, warnings can be accepted. Answering Yes falls through to the
                    // Close below with the new settings kept.
                    DialogResult dr = MessageBox.Show(this, wsb.ToString(), this.Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    // Any answer other than Yes keeps the dialog open with the previous settings
                    // put back.
                    if (dr != DialogResult.Yes)
                    {
                        restore();
                        return;
                    }
                }
            }

            // Reached only when analysis is unchecked or every check above passed. The settings
            // written earlier remain in forFootingDesigner.
            Close();
        }

        /// <summary>
        /// This is the standard designer pattern that releases the component container only when
        /// disposing explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, sets its layout and starting value, and wires the Load,
        /// CheckedChanged and Click handlers. Layout is suspended and the grid and spinners are
        /// held in BeginInit/EndInit until all their properties are set. Spinner Minimum and
        /// Maximum are set here before Load clamps the stored values against them.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.checkBox4 = new System.Windows.Forms.CheckBox();
            this.checkBox5 = new System.Windows.Forms.CheckBox();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.checkBoxCap = new System.Windows.Forms.CheckBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelConvergence = new System.Windows.Forms.Label();
            this.labelMaxCycles = new System.Windows.Forms.Label();
            this.labelTol = new System.Windows.Forms.Label();
            this.labelCap = new System.Windows.Forms.Label();
            this.labelDiff = new System.Windows.Forms.Label();
            this.numMaxCycles = new System.Windows.Forms.NumericUpDown();
            this.numTolMm = new System.Windows.Forms.NumericUpDown();
            this.numCapMm = new System.Windows.Forms.NumericUpDown();
            this.numDiffWarnMm = new System.Windows.Forms.NumericUpDown();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.groupResults = new System.Windows.Forms.GroupBox();
            this.dataGridViewResults = new System.Windows.Forms.DataGridView();
            this.colFooting = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colJoint = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSi = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colQmax = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxCycles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTolMm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCapMm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDiffWarnMm)).BeginInit();
            this.SuspendLayout();
            //
            // checkBox1
            //
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(21, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(200, 17);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "Perform Footing Settlement Analysis";
            this.checkBox1.UseVisualStyleBackColor = true;

            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new System.Drawing.Point(21, 34);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(68, 17);
            this.checkBox2.TabIndex = 1;
            this.checkBox2.Text = "Iterative";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);

            this.labelMaxCycles.AutoSize = true;
            this.labelMaxCycles.Location = new System.Drawing.Point(110, 35);
            this.labelMaxCycles.Name = "labelMaxCycles";
            this.labelMaxCycles.Size = new System.Drawing.Size(66, 13);
            this.labelMaxCycles.TabIndex = 12;
            this.labelMaxCycles.Text = "Max cycles:";

            this.numMaxCycles.Location = new System.Drawing.Point(182, 32);
            this.numMaxCycles.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numMaxCycles.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numMaxCycles.Name = "numMaxCycles";
            this.numMaxCycles.Size = new System.Drawing.Size(48, 20);
            this.numMaxCycles.TabIndex = 13;
            this.numMaxCycles.Value = new decimal(new int[] { 5, 0, 0, 0 });

            this.labelTol.AutoSize = true;
            this.labelTol.Location = new System.Drawing.Point(240, 35);
            this.labelTol.Name = "labelTol";
            this.labelTol.Size = new System.Drawing.Size(55, 13);
            this.labelTol.TabIndex = 14;
            this.labelTol.Text = "Tol (mm):";

            this.numTolMm.DecimalPlaces = 3;
            this.numTolMm.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numTolMm.Location = new System.Drawing.Point(300, 32);
            this.numTolMm.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
            this.numTolMm.Minimum = new decimal(new int[] { 1, 0, 0, 196608 });
            this.numTolMm.Name = "numTolMm";
            this.numTolMm.Size = new System.Drawing.Size(64, 20);
            this.numTolMm.TabIndex = 15;
            this.numTolMm.Value = new decimal(new int[] { 1, 0, 0, 65536 });

            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new System.Drawing.Point(21, 58);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(81, 17);
            this.checkBox3.TabIndex = 2;
            this.checkBox3.Text = "Calculate Si";
            this.checkBox3.UseVisualStyleBackColor = true;

            this.checkBox4.AutoSize = true;
            this.checkBox4.Location = new System.Drawing.Point(21, 79);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new System.Drawing.Size(84, 17);
            this.checkBox4.TabIndex = 3;
            this.checkBox4.Text = "Calculate Sc";
            this.checkBox4.UseVisualStyleBackColor = true;

            this.checkBox5.AutoSize = true;
            this.checkBox5.Location = new System.Drawing.Point(124, 58);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new System.Drawing.Size(140, 17);
            this.checkBox5.TabIndex = 4;
            this.checkBox5.Text = "By Order (Si then Sc)";
            this.checkBox5.UseVisualStyleBackColor = true;

            this.checkBox6.AutoSize = true;
            this.checkBox6.Location = new System.Drawing.Point(124, 79);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new System.Drawing.Size(117, 17);
            this.checkBox6.TabIndex = 5;
            this.checkBox6.Text = "Include In Dynamic";
            this.checkBox6.UseVisualStyleBackColor = true;

            this.checkBoxCap.AutoSize = true;
            this.checkBoxCap.Location = new System.Drawing.Point(21, 102);
            this.checkBoxCap.Name = "checkBoxCap";
            this.checkBoxCap.Size = new System.Drawing.Size(120, 17);
            this.checkBoxCap.TabIndex = 18;
            this.checkBoxCap.Text = "Cap settlement";
            this.checkBoxCap.UseVisualStyleBackColor = true;
            this.checkBoxCap.CheckedChanged += new System.EventHandler(this.checkBoxCap_CheckedChanged);

            this.labelCap.AutoSize = true;
            this.labelCap.Location = new System.Drawing.Point(145, 103);
            this.labelCap.Name = "labelCap";
            this.labelCap.Size = new System.Drawing.Size(58, 13);
            this.labelCap.TabIndex = 19;
            this.labelCap.Text = "Cap (mm):";

            this.numCapMm.DecimalPlaces = 1;
            this.numCapMm.Location = new System.Drawing.Point(210, 100);
            this.numCapMm.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.numCapMm.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numCapMm.Name = "numCapMm";
            this.numCapMm.Size = new System.Drawing.Size(58, 20);
            this.numCapMm.TabIndex = 20;
            this.numCapMm.Value = new decimal(new int[] { 50, 0, 0, 0 });

            this.labelDiff.AutoSize = true;
            this.labelDiff.Location = new System.Drawing.Point(280, 103);
            this.labelDiff.Name = "labelDiff";
            this.labelDiff.Size = new System.Drawing.Size(95, 13);
            this.labelDiff.TabIndex = 21;
            this.labelDiff.Text = "Diff warn (mm):";

            this.numDiffWarnMm.DecimalPlaces = 1;
            this.numDiffWarnMm.Location = new System.Drawing.Point(380, 100);
            this.numDiffWarnMm.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            this.numDiffWarnMm.Name = "numDiffWarnMm";
            this.numDiffWarnMm.Size = new System.Drawing.Size(58, 20);
            this.numDiffWarnMm.TabIndex = 22;
            this.numDiffWarnMm.Value = new decimal(new int[] { 25, 0, 0, 0 });

            this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelStatus.Location = new System.Drawing.Point(18, 126);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(470, 22);
            this.labelStatus.TabIndex = 6;
            this.labelStatus.Text = "Readiness:";

            this.labelConvergence.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelConvergence.Location = new System.Drawing.Point(18, 148);
            this.labelConvergence.Name = "labelConvergence";
            this.labelConvergence.Size = new System.Drawing.Size(470, 20);
            this.labelConvergence.TabIndex = 16;
            this.labelConvergence.Text = "";

            this.button3.Location = new System.Drawing.Point(21, 172);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(95, 26);
            this.button3.TabIndex = 7;
            this.button3.Text = "Check readiness";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);

            this.button4.Location = new System.Drawing.Point(122, 172);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(80, 26);
            this.button4.TabIndex = 8;
            this.button4.Text = "Show report";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);

            this.button5.Location = new System.Drawing.Point(208, 172);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(90, 26);
            this.button5.TabIndex = 17;
            this.button5.Text = "Assumptions";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);

            this.button6.Location = new System.Drawing.Point(304, 172);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(80, 26);
            this.button6.TabIndex = 23;
            this.button6.Text = "Limits";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Click += new System.EventHandler(this.button6_Click);

            this.button7.Location = new System.Drawing.Point(390, 172);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(80, 26);
            this.button7.TabIndex = 24;
            this.button7.Text = "Smoke test";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Click += new System.EventHandler(this.button7_Click);

            this.groupResults.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupResults.Controls.Add(this.dataGridViewResults);
            this.groupResults.Location = new System.Drawing.Point(12, 208);
            this.groupResults.Name = "groupResults";
            this.groupResults.Size = new System.Drawing.Size(472, 190);
            this.groupResults.TabIndex = 9;
            this.groupResults.TabStop = false;
            this.groupResults.Text = "Last analysis results (mm)";

            this.dataGridViewResults.AllowUserToAddRows = false;
            this.dataGridViewResults.AllowUserToDeleteRows = false;
            this.dataGridViewResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewResults.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colFooting,
            this.colJoint,
            this.colSi,
            this.colSc,
            this.colTotal,
            this.colQmax});
            this.dataGridViewResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewResults.Location = new System.Drawing.Point(3, 16);
            this.dataGridViewResults.Name = "dataGridViewResults";
            this.dataGridViewResults.ReadOnly = true;
            this.dataGridViewResults.RowHeadersVisible = false;
            this.dataGridViewResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewResults.Size = new System.Drawing.Size(466, 171);
            this.dataGridViewResults.TabIndex = 0;

            this.colFooting.HeaderText = "Footing";
            this.colFooting.Name = "colFooting";
            this.colFooting.ReadOnly = true;
            this.colFooting.Width = 55;

            this.colJoint.HeaderText = "Joint";
            this.colJoint.Name = "colJoint";
            this.colJoint.ReadOnly = true;
            this.colJoint.Width = 55;

            this.colSi.HeaderText = "Si";
            this.colSi.Name = "colSi";
            this.colSi.ReadOnly = true;
            this.colSi.Width = 70;

            this.colSc.HeaderText = "Sc";
            this.colSc.Name = "colSc";
            this.colSc.ReadOnly = true;
            this.colSc.Width = 70;

            this.colTotal.HeaderText = "Total";
            this.colTotal.Name = "colTotal";
            this.colTotal.ReadOnly = true;
            this.colTotal.Width = 70;

            this.colQmax.HeaderText = "qMax";
            this.colQmax.Name = "colQmax";
            this.colQmax.ReadOnly = true;
            this.colQmax.Width = 70;

            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.button1.Location = new System.Drawing.Point(140, 410);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 26);
            this.button1.TabIndex = 10;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);

            this.button2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.button2.Location = new System.Drawing.Point(250, 410);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 26);
            this.button2.TabIndex = 11;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 448);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupResults);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.labelConvergence);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.numDiffWarnMm);
            this.Controls.Add(this.labelDiff);
            this.Controls.Add(this.numCapMm);
            this.Controls.Add(this.labelCap);
            this.Controls.Add(this.checkBoxCap);
            this.Controls.Add(this.numTolMm);
            this.Controls.Add(this.labelTol);
            this.Controls.Add(this.numMaxCycles);
            this.Controls.Add(this.labelMaxCycles);
            this.Controls.Add(this.checkBox6);
            this.Controls.Add(this.checkBox5);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FootingSettlementAnalysisForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Footing Settlement Analysis";
            this.Load += new System.EventHandler(this.FootingSettlementAnalysisForm_Load);
            this.groupResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxCycles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTolMm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCapMm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDiffWarnMm)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
