/*
 * Shows a property grid bound to a CableElementPropertyModel built for one cable index, and writes
 * the edited values back only when Apply succeeds. ApplyClick asks the model to apply itself; only
 * a true result marks the form as applied and closes it with OK. Every close clears
 * CableUi.Highlight, but only a close after a successful apply refreshes the cable views and asks
 * the main form to rebuild its temp files. Language 1 also switches the layout to right-to-left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Editable cable element information grid.
    /// <para>
    /// Apply writes through <see cref="CableElementPropertyModel"/>. Cancel
    /// publishes nothing. Apply is disabled during analysis.</para>
    /// </summary>
    public sealed class CableElementInformationForm : Form
    {
        /// <summary>
        /// Fixed at construction; shown read-only in the name box and passed to the model.
        /// </summary>
        private readonly int _cableIndex;
        private CableElementPropertyModel _model;
        /// <summary>
        /// Set only in ApplyClick after ApplyToModel returns true; the FormClosed handler reads it,
        /// so Cancel or the window close box skips the view refresh and temp-file rebuild.
        /// </summary>
        private bool _applied;

        private readonly PropertyGrid _grid = new PropertyGrid();
        private readonly Label _lblName = new Label { AutoSize = true };
        private readonly TextBox _txtName = new TextBox { ReadOnly = true };
        private readonly Button _apply = new Button();
        private readonly Button _cancel = new Button();

        public CableElementInformationForm(int cableIndex)
        {
            _cableIndex = cableIndex;

            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 520);
            MinimumSize = new Size(360, 400);
            Font = new System.Drawing.Font("Segoe UI", 9F);

            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            _lblName.SetBounds(12, 12, 100, 20);
            _txtName.SetBounds(120, 10, 100, 23);
            _txtName.Text = cableIndex.ToString();

            _grid.SetBounds(12, 44, 416, 420);
            _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _grid.ToolbarVisible = false;
            _grid.HelpVisible = false;
            // Redraws every row after an edit, so any row whose shown value depends on the edited
            // property is updated too.
            _grid.PropertyValueChanged += (_, __) => _grid.Refresh();

            _apply.SetBounds(240, 478, 85, 28);
            _cancel.SetBounds(335, 478, 85, 28);
            _apply.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // With CancelButton set, Escape closes the form with a Cancel result.
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;
            _apply.Click += ApplyClick;
            _cancel.Click += (_, __) => Close();

            Controls.AddRange(new Control[] { _lblName, _txtName, _grid, _apply, _cancel });

            ApplyLanguage();

            _model = new CableElementPropertyModel(cableIndex);
            _grid.SelectedObject = _model;

            // ApplyClick checks the flag again on each click, so Apply stays blocked even if
            // analysis starts after the form opened.
            if (Myglobals.IfAnalysis == 1)
                _apply.Enabled = false;

            // Runs for every way of closing, so the highlight is cleared first, before the applied
            // check.
            FormClosed += (_, __) =>
            {
                CableUi.Highlight = 0;
                if (!_applied) return;
                CableUi.RefreshViews();
                // A failure while rebuilding temp files is swallowed so it does not surface from
                // the close; the model was already written by ApplyToModel.
                try
                {
                    MainForm mainForm = MainForm.TryGetMainForm();
                    if (mainForm != null && !mainForm.IsDisposed) mainForm.MakeTempFiles(true);
                }
                catch { }
            };
        }

        private void ApplyLanguage()
        {
            bool ar = Myglobals.TheLanguage == 1;
            bool ru = Myglobals.TheLanguage == 2;
            Text = ar ? "بيانات عنصر الكابل" : ru ? "Информация о кабеле" : "Cable Element Information";
            _lblName.Text = ar ? "الاسم المميز" : ru ? "Уникальное имя" : "Unique Name";
            _apply.Text = ar ? "تطبيق" : ru ? "Применить" : "Apply";
            _cancel.Text = ar ? "إلغاء" : ru ? "Отмена" : "Cancel";
        }

        private void ApplyClick(object sender, EventArgs e)
        {
            if (Myglobals.IfAnalysis == 1) return;
            // On false the dialog stays open with _applied unset, letting the user correct the
            // values.
            if (!_model.ApplyToModel()) return;
            _applied = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
