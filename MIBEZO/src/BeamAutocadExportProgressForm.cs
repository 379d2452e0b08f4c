/*
 * The caller creates this window with the expected beam count, calls Report with each beam's
 * zero-based index, may call ReportSaving, and polls CancelRequested. The Cancel button only sets
 * that flag and leaves the window open, so stopping and closing are up to the caller.
 */
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Modeless progress window for the beam AutoCAD batch export. Pumps the message loop so the
    /// host can keep updating and lets the user request cancellation between beams.
    /// </summary>
    public sealed class BeamAutocadExportProgressForm : Form
    {
        private readonly Label _status;
        private readonly Label _detail;
        private readonly ProgressBar _bar;
        private readonly Button _btnCancel;

        public bool CancelRequested { get; private set; }

        public BeamAutocadExportProgressForm(int totalCount)
        {
            Text = UiLang.T("Exporting to AutoCAD…", "جاري التصدير إلى أوتوكاد…", "Экспорт в AutoCAD…");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // With no control box the window cannot be closed from its title bar; Cancel is the
            // user's only control.
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(420, 140);
            RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;

            _status = new Label
            {
                AutoSize = false,
                Location = new System.Drawing.Point(16, 14),
                Size = new System.Drawing.Size(388, 22),
                Text = UiLang.T("Preparing…", "جاري التحضير…", "Подготовка…")
            };
            _detail = new Label
            {
                AutoSize = false,
                Location = new System.Drawing.Point(16, 38),
                Size = new System.Drawing.Size(388, 20),
                ForeColor = System.Drawing.Color.DimGray,
                Text = ""
            };
            _bar = new ProgressBar
            {
                Location = new System.Drawing.Point(16, 68),
                Size = new System.Drawing.Size(388, 22),
                Minimum = 0,
                Maximum = System.Math.Max(1, totalCount),
                Value = 0,
                Style = ProgressBarStyle.Continuous
            };
            _btnCancel = new Button
            {
                Text = UiLang.T("Cancel", "إلغاء", "Отмена"),
                Location = new System.Drawing.Point(316, 102),
                Size = new System.Drawing.Size(88, 28)
            };
            // Disabling the button makes the request one-shot; the flag is never cleared, so a
            // single form serves one export run.
            _btnCancel.Click += (s, e) =>
            {
                CancelRequested = true;
                _btnCancel.Enabled = false;
                _status.Text = UiLang.T("Cancelling…", "جاري الإلغاء…", "Отмена…");
            };

            Controls.AddRange(new Control[] { _status, _detail, _bar, _btnCancel });
        }

        /// <summary>
        /// Clamps the displayed position to 0..max(1, total): index 2 of 5 shows "3 of 5", index 7
        /// of 5 shows "5 of 5", and index 0 with total 0 shows "1 of 1". The bar's maximum is reset
        /// on every call, so the total may change between calls.
        /// </summary>
        public void Report(int zeroBasedIndex, int total, string beamName)
        {
            // Calls made after the form is disposed do nothing instead of touching disposed
            // controls.
            if (IsDisposed)
                return;
            int maxValue = System.Math.Max(1, total);
            int cur = System.Math.Max(0, System.Math.Min(zeroBasedIndex + 1, maxValue));
            _bar.Maximum = maxValue;
            _bar.Value = System.Math.Min(cur, maxValue);
            _status.Text = UiLang.T("Exporting beam " + cur + " of " + maxValue,
                "تصدير الجائز " + cur + " من " + maxValue,
                "Экспорт балки " + cur + " из " + maxValue);
            _detail.Text = string.IsNullOrWhiteSpace(beamName) ? "" : beamName.Trim();
            // Refresh repaints at once, and DoEvents then handles pending messages. This is what
            // lets a Cancel click register while the caller's export loop keeps the UI thread
            // busy.
            Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Switches the text to the saving stage and clears the beam name, while the progress bar
        /// keeps its last value.
        /// </summary>
        public void ReportSaving()
        {
            if (IsDisposed)
                return;
            _status.Text = UiLang.T("Saving DWG…", "جاري حفظ الملف…", "Сохранение DWG…");
            _detail.Text = "";
            Refresh();
            Application.DoEvents();
        }
    }
}
