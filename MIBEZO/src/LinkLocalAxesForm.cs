/*
 * Reads one angle in degrees and assigns it to the currently selected links through
 * LinkElementStoreAccess.AssignAngleToSelected. Both OK and Apply go through TryApply, which
 * checks the text, then requires the assignment to report at least one link before it marks the
 * file changed, rebuilds the main form's temp files and redraws the 2D, 3D and elevation views. A
 * failed check shows a message and leaves the dialog open. While the analysis flag is 1, OK and
 * Apply are disabled.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Local-axes assignment for the selected links (Link Assignment → Local
    /// Axes). One angle input; OK applies the angle to the selected links and
    /// closes, Apply applies keeping the dialog open; non-numeric input warns.
    /// </summary>
    public class LinkLocalAxesForm : Form
    {
        /// <summary>
        /// Starts as "0", so pressing OK without editing assigns a zero angle.
        /// </summary>
        private readonly TextBox _angle = new TextBox();
        private readonly Label _angleLabel = new Label();
        private readonly Label _unit = new Label();
        private readonly GroupBox _group = new GroupBox();
        private readonly Button _ok = new Button();
        private readonly Button _close = new Button();
        private readonly Button _apply = new Button();

        public LinkLocalAxesForm()
        {
            Text = "Link Assignment - Local Axes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 148);
            Font = new Font("Segoe UI", 9F);

            _group.SetBounds(12, 8, 396, 84);
            _angleLabel.SetBounds(16, 36, 140, 20);
            _angle.SetBounds(168, 33, 80, 23);
            _angle.Text = "0";
            _unit.SetBounds(256, 36, 40, 20);
            _unit.Text = "deg";
            _ok.SetBounds(148, 104, 80, 28);
            _close.SetBounds(236, 104, 80, 28);
            _apply.SetBounds(324, 104, 80, 28);

            // Close and Escape dismiss the dialog with Cancel without calling TryApply.
            _close.DialogResult = DialogResult.Cancel;
            CancelButton = _close;

            // Close runs only after a true result, so a bad number or an empty selection keeps the
            // dialog open behind its message box.
            _ok.Click += (_, __) => { if (TryApply()) Close(); };
            _close.Click += (_, __) => Close();
            _apply.Click += (_, __) => TryApply();

            _group.Controls.AddRange(new Control[] { _angleLabel, _angle, _unit });
            Controls.AddRange(new Control[] { _group, _ok, _close, _apply });
            ApplyLanguage();

            // TryApply is reached only from OK and Apply, so disabling these two buttons blocks
            // assignment during analysis.
            if (Myglobals.IfAnalysis == 1)
            {
                _ok.Enabled = false;
                _apply.Enabled = false;
            }
        }

        private void ApplyLanguage()
        {
            bool ar = Myglobals.TheLanguage == 1;
            bool ru = Myglobals.TheLanguage == 2;
            Text = ar ? "إسناد اللينك - المحاور المحلية"
                : ru ? "Назначение Link - локальные оси" : "Link Assignment - Local Axes";
            _group.Text = ar ? "الزاوية عن الاتجاه الافتراضي"
                : ru ? "Угол от направления по умолчанию" : "Angle from Default Direction";
            _angleLabel.Text = ar ? "زاوية المحاور المحلية"
                : ru ? "Угол локальных осей" : "Local Axes Angle";
            _ok.Text = ar ? "إدخال" : ru ? "ОК" : "OK";
            _close.Text = ar ? "إغلاق" : ru ? "Закрыть" : "Close";
            _apply.Text = ar ? "تطبيق" : ru ? "Применить" : "Apply";
        }

        private bool TryApply()
        {
            double angle;
            // Tries the current culture first, then the invariant one. Example: under a culture
            // with a comma decimal separator, "12,5" parses as 12.5 on the first try, and "12.5"
            // fails there (Float does not allow thousands separators) but parses as 12.5 on the
            // invariant try.
            if (!double.TryParse(_angle.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out angle)
                && !double.TryParse(_angle.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out angle))
            {
                System.Windows.Forms.MessageBox.Show(this,
                    Myglobals.TheLanguage == 1
                        ? "زاوية المحاور المحلية ليست رقماً."
                        : Myglobals.TheLanguage == 2
                        ? "Угол локальных осей не является числом."
                        : "The local-axes angle is not a number.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // TryParse accepts the culture's NaN and infinity symbols, so these are rejected here
            // with the same warning.
            if (double.IsNaN(angle) || double.IsInfinity(angle))
            {
                System.Windows.Forms.MessageBox.Show(this,
                    Myglobals.TheLanguage == 1
                        ? "زاوية المحاور المحلية ليست رقماً."
                        : Myglobals.TheLanguage == 2
                        ? "Угол локальных осей не является числом."
                        : "The local-axes angle is not a number.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // A result of zero or less is treated as no link changed; the information message is
            // shown and the file is not flagged as changed.
            if (LinkElementStoreAccess.AssignAngleToSelected(angle) <= 0)
            {
                System.Windows.Forms.MessageBox.Show(this,
                    Myglobals.TheLanguage == 1
                        ? "يجب رسم لينك وتحديده أولاً قبل إسناد زاوية المحاور المحلية."
                        : Myglobals.TheLanguage == 2
                        ? "Сначала нарисуйте и выберите Link, затем задайте угол локальных осей."
                        : "Draw and select a link before assigning a local-axes angle.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // Set only after at least one link received the angle.
            Myglobals.TheFileIsChanged = 1;
            // The temp-file rebuild and the redraw each have their own try, so a failure in the
            // first does not skip the redraw, and neither one undoes the assignment or changes the
            // true result.
            try
            {
                MainForm mainForm = MainForm.TryGetMainForm();
                if (mainForm != null && !mainForm.IsDisposed) mainForm.MakeTempFiles(true);
            }
            catch { }
            try
            {
                DROWcls drw = new DROWcls();
                drw.Render2d();
                drw.Render3d();
                drw.Renderelev();
            }
            catch { }
            return true;
        }
    }
}
