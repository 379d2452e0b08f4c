/*
 * Shows a dialog that plots pseudo spectral acceleration against period or frequency for the draft
 * time histories listed in the grid, with one curve per damping ratio in _dampValues. Rebuild runs
 * on grid selection changes, finished scale edits, radio button changes, leaving the k or band
 * box, and adding or deleting a ratio; it is suppressed while _busy is set during bulk grid
 * filling. Rebuild reads the chosen rows through RowsForMode and multiplies each history's
 * accelerations by its Scale Factor cell. It then builds a 101-point abscissa with NiceCeiling and
 * BuildAxis, computes one curve per history and ratio with OneCurve, and merges the histories with
 * Combine according to the checked plot option. The resulting max and min are kept in
 * _frozenStatus, which OnHover appends to the plot's hover text. Captions set in the constructor
 * are replaced on load by ApplyLanguage, which finds most controls by their Name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// "Response Spectrum for Specified Damping Ratios".
    ///
    /// Left: the plot with a status line beneath. Right: one group box per
    /// concern (histories, damping ratios, plot options, axes, widening),
    /// rows stretched to the form height.
    ///
    /// Each history carries a scale factor that multiplies its samples before
    /// the spectra are computed.
    /// </summary>
    public class TimeHistorySpectrumForm : Form
    {
        /// <summary>
        /// Receives the curves from Rebuild through SetSeries and reports hover text through
        /// HoverChanged.
        /// </summary>
        private readonly TimeHistoryPlot _plot;
        private readonly TextBox _status;

        /// <summary>
        /// One row per draft history: column 0 is the read-only name, column 1 the editable scale
        /// factor text, and each row's Tag holds the draft index it was filled from.
        /// </summary>
        private readonly DataGridView _grid;
        private readonly TextBox _dampBox;
        private readonly ListBox _damps;
        /// <summary>
        /// Damping ratios as fractions (0.05 for 5 %), kept in the same order as the items of
        /// _damps, so one index picks the list text, the swatch color and the curve color.
        /// </summary>
        private readonly List<double> _dampValues = new List<double>();

        /// <summary>
        /// The five plot options form one radio group because they share optArea. Combine tests
        /// them in order and falls back to mean plus k sigma when none of the first four is
        /// checked.
        /// </summary>
        private readonly RadioButton _sel, _env, _median, _mean, _meanStd;
        /// <summary>
        /// Holds k for mean plus k standard deviations; Rebuild uses 1 when it does not parse.
        /// </summary>
        private readonly TextBox _kBox;
        private readonly RadioButton _noWiden, _widen;
        /// <summary>
        /// Widening band in percent, used only while _widen is checked; Rebuild clamps it to 0 to
        /// 90 %.
        /// </summary>
        private readonly TextBox _widenBox;
        private readonly RadioButton _period, _freq;
        private readonly RadioButton _xLin, _xLog, _yLin, _yLog;

        /// <summary>
        /// Set while OnLoad fills the grid so that selection events do not rebuild once per row;
        /// every handler and Rebuild itself check it.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Max and min text from the last Rebuild; kept apart so OnHover can show it after the
        /// changing hover text.
        /// </summary>
        private string _frozenStatus = "";

        public TimeHistorySpectrumForm()
        {
            // =================================================================
            // Chrome
            // =================================================================
            Text = "Response Spectrum for Specified Damping Ratios";
            AutoScaleMode = AutoScaleMode.Font;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MinimumSize = new Size(980, 640);
            ClientSize = new Size(1080, 680);

            // =================================================================
            // Left column
            // =================================================================
            _plot = new TimeHistoryPlot { Dock = DockStyle.Fill };
            // Hover text from the plot goes to OnHover, which joins it with the frozen max/min
            // line.
            _plot.HoverChanged += OnHover;

            _status = new TextBox
            {
                ReadOnly = true,
                Dock = DockStyle.Bottom,
                Height = 24,
            };

            Panel plotPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 8, 4, 8) };
            GroupBox plotBox = new GroupBox { Name = "plotBox", Text = "Response Spectrum Plot", Dock = DockStyle.Fill };
            plotBox.Controls.Add(_plot);
            // The Fill plot is added before the Bottom status box, so the status box is docked
            // first along the bottom edge and the plot takes the remaining space.
            plotBox.Controls.Add(_status);
            plotPanel.Controls.Add(plotBox);

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = true,
                EditMode = DataGridViewEditMode.EditOnEnter,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BackgroundColor = Color.White,
            };
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Time History", ReadOnly = true, Name = "hist" });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Scale Factor", Name = "scale" });
            // Changing the selected rows recomputes the plot, which matters in the envelope,
            // median and mean modes where every selected row counts.
            _grid.SelectionChanged += (a, b) => { if (!_busy) Rebuild(); };
            // A new scale factor applies only when its cell leaves edit mode, not on each key.
            _grid.CellEndEdit += (a, b) => { if (!_busy) Rebuild(); };

            GroupBox histBox = new GroupBox { Name = "histBox", Text = "Defined Time Histories", Dock = DockStyle.Fill };
            histBox.Controls.Add(_grid);

            // ----- specified damping ratios -----
            _dampBox = new TextBox { Bounds = new Rectangle(8, 20, 70, 24) };
            // Nothing happens while typing in _dampBox; only this button passes its text to
            // AddDamping.
            Button addDamp = new Button { Name = "addDamp", Text = "Add", Bounds = new Rectangle(84, 18, 72, 23), UseVisualStyleBackColor = true };
            addDamp.Click += (a, b) => AddDamping();

            // Owner-drawn so that DrawDamp can paint a color swatch matching each damping curve.
            _damps = new ListBox
            {
                Bounds = new Rectangle(8, 50, 150, 110),
                IntegralHeight = false,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 18,
            };
            _damps.DrawItem += DrawDamp;

            Button delDamp = new Button { Name = "delDamp", Text = "Delete", Bounds = new Rectangle(8, 168, 168, 23), UseVisualStyleBackColor = true };
            delDamp.Click += (a, b) => DeleteDamping();

            GroupBox dampBox = new GroupBox { Name = "dampBox", Text = "Specified Damping Ratios", Dock = DockStyle.Fill };
            dampBox.Controls.Add(_dampBox);
            dampBox.Controls.Add(addDamp);
            dampBox.Controls.Add(_damps);
            dampBox.Controls.Add(delDamp);

            // ----- plot options -----
            _sel = Radio("Plot spectrum for selected history");
            _env = Radio("Plot envelope spectrum for selected histories");
            _median = Radio("Plot median spectrum for selected histories");
            _mean = Radio("Plot mean spectrum for selected histories");
            _meanStd = Radio("Plot mean plus");
            // Placed on the same line as the "Plot mean plus" button, with kLab after it, so the
            // three read as one sentence.
            _kBox = new TextBox { Text = "1", Bounds = new Rectangle(148, 90, 42, 22) };
            Label kLab = new Label { Name = "kLab", AutoSize = true, Text = "times standard deviation", Location = new Point(196, 93) };

            _sel.Location = new Point(4, 4);
            _env.Location = new Point(4, 26);
            _median.Location = new Point(4, 48);
            _mean.Location = new Point(4, 70);
            _meanStd.Location = new Point(4, 92);
            _sel.Checked = true;

            Panel optArea = new Panel { Dock = DockStyle.Fill };
            optArea.Controls.Add(_sel);
            optArea.Controls.Add(_env);
            optArea.Controls.Add(_median);
            optArea.Controls.Add(_mean);
            optArea.Controls.Add(_meanStd);
            optArea.Controls.Add(_kBox);
            optArea.Controls.Add(kLab);

            GroupBox optBox = new GroupBox { Name = "optBox", Text = "Response Spectrum Plot Options", Dock = DockStyle.Fill };
            optBox.Controls.Add(optArea);

            // ----- axes -----
            _period = Radio("Period");
            // Each pair below sits in its own panel (hItem, hScale, vScale), which keeps the three
            // pairs as separate radio groups even though two pairs share the same captions.
            _freq = Radio("Frequency");
            _period.Checked = true;

            _xLin = Radio("Linear Scale");
            _xLog = Radio("Logarithmic Scale");
            _xLin.Checked = true;

            _yLin = Radio("Linear Scale");
            _yLog = Radio("Logarithmic Scale");
            _yLin.Checked = true;

            Label hx = new Label { Name = "hx", AutoSize = true, Text = "Horizontal Axis Item", Location = new Point(4, 2) };
            Label hs = new Label { Name = "hs", AutoSize = true, Text = "Horizontal Axis Scale", Location = new Point(4, 2) };
            Label vs = new Label { Name = "vs", AutoSize = true, Text = "Vertical Axis Scale", Location = new Point(4, 2) };

            _period.Location = new Point(16, 20);
            _freq.Location = new Point(16, 40);
            _xLin.Location = new Point(16, 20);
            _xLog.Location = new Point(16, 40);
            _yLin.Location = new Point(16, 20);
            _yLog.Location = new Point(16, 40);

            Panel hItem = new Panel { Dock = DockStyle.Top, Height = 64 };
            hItem.Controls.Add(hx);
            hItem.Controls.Add(_period);
            hItem.Controls.Add(_freq);

            Panel hScale = new Panel { Dock = DockStyle.Top, Height = 64 };
            hScale.Controls.Add(hs);
            hScale.Controls.Add(_xLin);
            hScale.Controls.Add(_xLog);

            Panel vScale = new Panel { Dock = DockStyle.Top, Height = 64 };
            vScale.Controls.Add(vs);
            vScale.Controls.Add(_yLin);
            vScale.Controls.Add(_yLog);

            Panel axArea = new Panel { Dock = DockStyle.Fill };
            // Panels docked Top are added in reverse, vScale first, so hItem ends up at the top
            // and vScale at the bottom.
            axArea.Controls.Add(vScale);
            axArea.Controls.Add(hScale);
            axArea.Controls.Add(hItem);

            GroupBox axesBox = new GroupBox { Name = "axesBox", Text = "Plot Axes Options", Dock = DockStyle.Fill };
            axesBox.Controls.Add(axArea);

            // ----- widening -----
            _noWiden = Radio("Do not widen");
            // _noWiden and _widen share wArea and so form their own group, apart from the plot
            // options.
            _widen = Radio("Widen by");
            _noWiden.Checked = true;
            _widenBox = new TextBox { Bounds = new Rectangle(120, 30, 48, 22) };
            Label pct = new Label { AutoSize = true, Text = "%", Location = new Point(174, 34) };

            _noWiden.Location = new Point(8, 8);
            _widen.Location = new Point(8, 32);

            Panel wArea = new Panel { Dock = DockStyle.Fill };
            wArea.Controls.Add(_noWiden);
            wArea.Controls.Add(_widen);
            wArea.Controls.Add(_widenBox);
            wArea.Controls.Add(pct);

            GroupBox widenBoxG = new GroupBox { Name = "widenBox", Text = "Response Spectrum Widening Options", Dock = DockStyle.Fill };
            widenBoxG.Controls.Add(wArea);

            // =================================================================
            // Events
            // =================================================================
            RadioButton[] radios = new RadioButton[]
            {
                _sel, _env, _median, _mean, _meanStd,
                _noWiden, _widen, _period, _freq,
                _xLin, _xLog, _yLin, _yLog,
            };
            // Switching a radio button raises CheckedChanged on both the button turned off and the
            // one turned on, so one click can run Rebuild twice.
            for (int i = 0; i < radios.Length; i++)
                radios[i].CheckedChanged += (a, b) => { if (!_busy) Rebuild(); };

            // The text boxes rebuild on Leave rather than on each keystroke, so a new k or band
            // takes effect once focus moves away.
            _kBox.Leave += (a, b) => { if (!_busy) Rebuild(); };
            _widenBox.Leave += (a, b) => { if (!_busy) Rebuild(); };

            // =================================================================
            // Right column layout: rows stretch with the form height.
            // =================================================================
            TableLayoutPanel right = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 3,
                Padding = new Padding(4, 8, 8, 8),
            };
            // The first row is fixed at 210 px for the history grid and damping list, the third at
            // 90 px for widening, and the middle row takes all extra height as the form grows.
            right.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58f));
            right.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42f));
            right.RowStyles.Add(new RowStyle(SizeType.Absolute, 210f)); // histories | damping
            right.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));  // options  | axes
            right.RowStyles.Add(new RowStyle(SizeType.Absolute, 90f));  // widening

            right.Controls.Add(histBox, 0, 0);
            right.Controls.Add(dampBox, 1, 0);
            right.Controls.Add(optBox, 0, 1);
            right.Controls.Add(axesBox, 1, 1);
            // The widening box spans both columns of the bottom row.
            right.SetColumnSpan(widenBoxG, 2);
            right.Controls.Add(widenBoxG, 0, 2);

            Button ok = new Button { Name = "ok", Text = "OK", Bounds = new Rectangle(0, 10, 72, 23), UseVisualStyleBackColor = true, DialogResult = DialogResult.OK };

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            bottom.Controls.Add(ok);
            // Centers OK on every resize of the bottom strip; Math.Max keeps it at the left edge
            // when the strip is narrower than the button.
            bottom.Resize += (a, b) => ok.Left = Math.Max(0, (bottom.ClientSize.Width - ok.Width) / 2);

            TableLayoutPanel main = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
            };
            // Splits the form 58/42 between the plot and the option column.
            main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58f));
            main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42f));
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            main.Controls.Add(plotPanel, 0, 0);
            main.Controls.Add(right, 1, 0);

            // main (Fill) is added before bottom (Bottom), so the OK strip is docked first and
            // main fills the rest.
            Controls.Add(main);
            Controls.Add(bottom);
            // Both Enter and Esc press OK, whose DialogResult closes the dialog with
            // DialogResult.OK either way.
            AcceptButton = ok;
            CancelButton = ok;

            // Damping defaults, grid rows and the first plot wait for Load, after every handler
            // above is wired.
            Load += OnLoad;
        }

        private static RadioButton Radio(string text)
        {
            // Auto-sized radio button with tight vertical margins; each caller sets the location.
            RadioButton r = new RadioButton
            {
                AutoSize = true,
                Text = text,
                Margin = new Padding(3, 2, 3, 2),
            };
            return r;
        }

        // =================================================================
        // Lifecycle
        // =================================================================
        private void OnLoad(object sender, EventArgs e)
        {
            // Captions are replaced before the first Rebuild, which also picks curve names and
            // axis titles through ThText.S.
            ApplyLanguage();

            // Default specified damping ratios.
            double[] defaults = new double[] { 0.0, 0.02, 0.03, 0.05, 0.07, 0.10 };
            // Default ratios run from 0 (undamped) to 0.10; each is appended in order, so each
            // gets the color at its index.
            for (int i = 0; i < defaults.Length; i++) _dampValues.Add(defaults[i]);
            RefillDamps();

            // _busy stops SelectionChanged from rebuilding for each added row and for selecting
            // row 0; one Rebuild runs at the end instead.
            _busy = true;
            _grid.Rows.Clear();
            // One row per draft history; the scale starts at "1" and Tag records the draft index
            // so Rebuild can find the draft from the row.
            for (int i = 0; i < TimeHistory.DraftCount; i++)
            {
                int r = _grid.Rows.Add();
                _grid.Rows[r].Cells[0].Value = TimeHistory.DraftName(i);
                _grid.Rows[r].Cells[1].Value = "1";
                _grid.Rows[r].Tag = i;
            }
            // Preselects the first history so the first plot has data; with no drafts the grid
            // stays empty and Rebuild clears the plot.
            if (_grid.Rows.Count > 0) _grid.Rows[0].Selected = true;
            _busy = false;

            Rebuild();
        }

        // =================================================================
        // Language. Captions are found by control Name.
        // =================================================================
        private void SetCap(string name, string en, string ar, string ru)
        {
            // Searches all nested controls by Name and sets only the first match; a name with no
            // match is ignored.
            Control[] c = Controls.Find(name, true);
            if (c.Length > 0) c[0].Text = ThText.S(en, ar, ru);
        }

        private void ApplyLanguage()
        {
            // Each caption passes English, Arabic and Russian text to ThText.S and shows what it
            // returns.
            Text = ThText.S("Response Spectrum for Specified Damping Ratios", "طيف الاستجابة لنسب تخامد محددة", "Спектр реакции для заданных затуханий");

            _grid.Columns[0].HeaderText = ThText.S("Time History", "السجل الزمني", "История");
            _grid.Columns[1].HeaderText = ThText.S("Scale Factor", "معامل القياس", "Масштаб");

            SetCap("plotBox", "Response Spectrum Plot", "رسم طيف الاستجابة", "График спектра реакции");
            SetCap("histBox", "Defined Time Histories", "السجلات المعرفة", "Заданные истории");
            SetCap("dampBox", "Specified Damping Ratios", "نسب التخامد", "Заданные затухания");
            SetCap("optBox", "Response Spectrum Plot Options", "خيارات الرسم", "Параметры графика");
            SetCap("axesBox", "Plot Axes Options", "خيارات المحاور", "Параметры осей");
            SetCap("widenBox", "Response Spectrum Widening Options", "خيارات التوسيع", "Параметры расширения");
            SetCap("hx", "Horizontal Axis Item", "المحور الأفقي", "Горизонтальная ось");
            SetCap("hs", "Horizontal Axis Scale", "مقياس المحور الأفقي", "Шкала горизонтальной оси");
            SetCap("vs", "Vertical Axis Scale", "مقياس المحور الشاقولي", "Шкала вертикальной оси");

            _sel.Text = ThText.S("Plot spectrum for selected history", "طيف السجل المحدد", "Спектр выбранной истории");
            _env.Text = ThText.S("Plot envelope spectrum for selected histories", "طيف الغلاف للسجلات المحددة", "Огибающая выбранных историй");
            _median.Text = ThText.S("Plot median spectrum for selected histories", "طيف الوسيط للسجلات المحددة", "Медиана выбранных историй");
            _mean.Text = ThText.S("Plot mean spectrum for selected histories", "طيف المتوسط للسجلات المحددة", "Среднее выбранных историй");
            _meanStd.Text = ThText.S("Plot mean plus", "المتوسط زائد", "Среднее плюс");

            Control[] kl = Controls.Find("kLab", true);
            if (kl.Length > 0) kl[0].Text = ThText.S("times standard deviation", "مرة الانحراف المعياري", "стандартных отклонений");

            _noWiden.Text = ThText.S("Do not widen", "بدون توسيع", "Не расширять");
            _widen.Text = ThText.S("Widen by", "توسيع بنسبة", "Расширить на");
            _period.Text = ThText.S("Period", "الدور", "Период");
            _freq.Text = ThText.S("Frequency", "التردد", "Частота");
            _xLin.Text = ThText.S("Linear Scale", "مقياس خطي", "Линейная шкала");
            _xLog.Text = ThText.S("Logarithmic Scale", "مقياس لوغاريتمي", "Логарифмическая шкала");
            // The vertical scale reuses the horizontal captions, so these two lines must follow
            // the _xLin and _xLog assignments.
            _yLin.Text = _xLin.Text;
            _yLog.Text = _xLog.Text;

            Control[] ok = Controls.Find("ok", true);
            if (ok.Length > 0) ok[0].Text = ThText.S("OK", "موافق", "ОК");

            Control[] ad = Controls.Find("addDamp", true);
            if (ad.Length > 0) ad[0].Text = ThText.S("Add", "إضافة", "Добавить");
            Control[] dd = Controls.Find("delDamp", true);
            if (dd.Length > 0) dd[0].Text = ThText.S("Delete", "حذف", "Удалить");

            _plot.EmptyText = ThText.S("No curve.", "لا يوجد منحني.", "Нет кривой.");
        }

        // =================================================================
        // Color sample next to each ratio.
        // =================================================================
        private void DrawDamp(object sender, DrawItemEventArgs e)
        {
            // Skips the -1 index a ListBox can pass when empty, and any index with no matching
            // ratio.
            if (e.Index < 0 || e.Index >= _dampValues.Count) return;
            e.DrawBackground();
            // Same modulo index as the curve color in Rebuild, so swatch and curve match; colors
            // repeat once there are more ratios than DampingColors entries.
            Color c = TimeHistory.DampingColors[e.Index % TimeHistory.DampingColors.Length];
            using (SolidBrush b = new SolidBrush(c))
                e.Graphics.FillRectangle(b, e.Bounds.Right - 28, e.Bounds.Top + 3, 20, e.Bounds.Height - 6);
            using (SolidBrush b = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(_dampValues[e.Index].ToString("0.####", System.Globalization.CultureInfo.InvariantCulture), e.Font, b, e.Bounds.Left + 4, e.Bounds.Top + 1);
            e.DrawFocusRectangle();
        }

        private void RefillDamps()
        {
            // Items mirror _dampValues one to one; BeginUpdate/EndUpdate avoid a redraw after each
            // add.
            _damps.BeginUpdate();
            _damps.Items.Clear();
            for (int i = 0; i < _dampValues.Count; i++)
                _damps.Items.Add(_dampValues[i].ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
            _damps.EndUpdate();
        }

        private void AddDamping()
        {
            double v;
            if (!TimeHistory.TryParse(_dampBox.Text, out v)) return;
            // Input above 1 is taken as a percent: "5" becomes 0.05, while "0.05" stays 0.05.
            if (v > 1.0) v /= 100.0;
            // Values outside 0 to just under 1 are then refused, so "1", "100" and "150" all fail.
            // A ratio within 1e-6 of an existing one is ignored, and new ratios are appended
            // unsorted, taking the next color.
            if (v < 0 || v >= 1.0) return;
            for (int i = 0; i < _dampValues.Count; i++)
                if (Math.Abs(_dampValues[i] - v) < 1e-6) return;

            _dampValues.Add(v);
            RefillDamps();
            Rebuild();
        }

        private void DeleteDamping()
        {
            int i = _damps.SelectedIndex;
            // Needs a selected item and keeps at least one ratio, since Rebuild does nothing with
            // an empty list. Deleting shifts later ratios up one index, so each takes the color of
            // the one before it.
            if (i < 0 || _dampValues.Count <= 1) return;
            _dampValues.RemoveAt(i);
            RefillDamps();
            Rebuild();
        }

        // =================================================================
        // Status line.
        // =================================================================
        private void OnHover(object sender, string text)
        {
            // Empty hover text shows only the max/min line; otherwise the hover text leads,
            // followed by four spaces.
            if (string.IsNullOrEmpty(text)) _status.Text = _frozenStatus;
            else _status.Text = text + "    " + _frozenStatus;
        }

        // =================================================================
        // Build the plot.
        // =================================================================
        private List<int> RowsForMode()
        {
            List<int> rows = new List<int>();
            // Single-history mode uses the current (focused) row, not the selection, so it yields
            // at most one row.
            if (_sel.Checked)
            {
                if (_grid.CurrentRow != null && !_grid.CurrentRow.IsNewRow)
                    rows.Add(_grid.CurrentRow.Index);
            }
            else
            {
                // Other modes take every selected row, sorted so the result does not depend on the
                // order in which rows were selected.
                for (int i = 0; i < _grid.SelectedRows.Count; i++)
                    rows.Add(_grid.SelectedRows[i].Index);
                rows.Sort();
            }
            // With nothing chosen the first row is used, so an empty list comes back only when the
            // grid has no rows.
            if (rows.Count == 0 && _grid.Rows.Count > 0) rows.Add(0);
            return rows;
        }

        private void Rebuild()
        {
            if (_busy) return;
            // With no ratios there are no curves, and the previous plot stays as it was.
            if (_dampValues.Count == 0) return;

            List<int> rows = RowsForMode();
            if (rows.Count == 0)
            {
                _plot.SetSeries(null, false);
                _frozenStatus = "";
                _status.Text = "";
                return;
            }

            UseWaitCursor = true;
            Cursor = Cursors.WaitCursor;
            // try/finally restores the cursor even when a computation throws or the early return
            // below is taken.
            try
            {
                // ----- the selected functions, in current units -----
                List<double[]> times = new List<double[]>();
                List<double[]> accs = new List<double[]>();

                double longest = 0.0;
                double steep = 0.0;

                for (int k = 0; k < rows.Count; k++)
                {
                    DataGridViewRow row = _grid.Rows[rows[k]];
                    // The draft index comes from the row's Tag set in OnLoad; a row without an int
                    // Tag falls back to its grid index, and indices outside the draft range are
                    // skipped.
                    int src = row.Tag is int ? (int)row.Tag : rows[k];
                    if (src < 0 || src >= TimeHistory.DraftCount) continue;

                    ThFunction f = TimeHistory.GetDraft(src);
                    List<double> tLst = new List<double>();
                    List<double> aLst = new List<double>();
                    // CopySeries fills matching time and acceleration lists; a history with fewer
                    // than two samples gives no duration or time step and is skipped.
                    TimeHistory.CopySeries(f, tLst, aLst);
                    if (tLst.Count < 2) continue;

                    // Scale stays 1 when the cell is empty or does not parse; a scale of 0 turns
                    // every acceleration to 0, and a negative scale flips the sign.
                    double scale = 1.0;
                    object sv = row.Cells[1].Value;
                    double parsed;
                    if (sv != null && TimeHistory.TryParse(Convert.ToString(sv), out parsed))
                        scale = parsed;

                    double[] t = tLst.ToArray();
                    double[] a = new double[aLst.Count];
                    // Only accelerations are scaled; times are used as stored.
                    for (int i = 0; i < aLst.Count; i++) a[i] = aLst[i] * scale;

                    times.Add(t);
                    accs.Add(a);

                    // Longest duration and smallest time step.
                    double len = t[t.Length - 1] - t[0];
                    // Duration is last minus first time, so a record running from 5 s to 25 s
                    // counts as 20 s.
                    if (len > longest) longest = len;

                    // steep ends as the smallest positive step over all chosen histories, e.g.
                    // 0.005 when one record steps by 0.01 s and another by 0.005 s; it stays 0 if
                    // no step is positive.
                    for (int i = 1; i < t.Length; i++)
                    {
                        double d = t[i] - t[i - 1];
                        if (d > 0 && (steep == 0 || d < steep)) steep = d;
                    }
                }

                // Every chosen row was skipped; the plot is cleared but the status line keeps its
                // previous text.
                if (times.Count == 0)
                {
                    _plot.SetSeries(null, false);
                    return;
                }

                // ----- T axis: the longest duration rounded up -----
                double tMax = NiceCeiling(longest);
                // tMax comes from NiceCeiling on the longest duration, so a 23.4 s record gives a
                // 40 s span.
                bool freq = _freq.Checked;
                bool log = _xLog.Checked;

                double[] periods;
                double[] axis;
                // periods always holds the periods passed to the PSA computation, while axis holds
                // the plotted values (periods or frequencies); both have 101 entries.
                BuildAxis(tMax, steep, freq, log, out periods, out axis);

                // ----- widening -----
                double band = 0.0;
                // "10" in the box gives band 0.10; an entry that does not parse leaves 0, and the
                // clamp keeps T times (1 - band) positive.
                if (_widen.Checked)
                {
                    double b;
                    if (TimeHistory.TryParse(_widenBox.Text, out b)) band = b / 100.0;
                    if (band < 0) band = 0;
                    if (band > 0.90) band = 0.90;
                }

                double kSigma = 1.0;
                double parsedK;
                // k stays 1 when _kBox does not parse; zero and negative values are used as typed.
                if (TimeHistory.TryParse(_kBox.Text, out parsedK)) kSigma = parsedK;

                // ----- one curve per specified ratio -----
                List<TimeHistorySeries> curves = new List<TimeHistorySeries>();
                // Extremes over all curves, with their abscissas, for the status line.
                double max = double.MinValue;
                double min = double.MaxValue;
                double argMax = 0, argMin = 0;

                // Outer loop per ratio, inner per history, so there are ratios × histories × 101
                // PSA calls, three times as many when widening is on.
                for (int d = 0; d < _dampValues.Count; d++)
                {
                    double zeta = _dampValues[d];

                    // One spectrum per time history.
                    List<double[]> one = new List<double[]>();
                    for (int h = 0; h < times.Count; h++)
                        one.Add(OneCurve(times[h], accs[h], periods, zeta, band));

                    // Merges the per-history curves at each abscissa into this ratio's single
                    // curve.
                    double[] y = Combine(one, kSigma);

                    TimeHistorySeries s = new TimeHistorySeries();
                    s.Name = ThText.S("Damping ", "تخامد ", "Затухание ") + zeta.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
                    // Same modulo color as the swatch DrawDamp paints for index d.
                    s.Color = TimeHistory.DampingColors[d % TimeHistory.DampingColors.Length];
                    // All curves share one axis array.
                    s.X = axis;
                    s.Y = y;
                    curves.Add(s);

                    for (int i = 0; i < y.Length; i++)
                    {
                        // Max and min skip NaN and infinite values and, on a log vertical axis,
                        // values at or below zero that cannot be drawn.
                        if (double.IsNaN(y[i]) || double.IsInfinity(y[i])) continue;
                        if (_yLog.Checked && y[i] <= 0) continue;
                        if (y[i] > max) { max = y[i]; argMax = axis[i]; }
                        if (y[i] < min) { min = y[i]; argMin = axis[i]; }
                    }
                }

                _plot.LogX = log;
                _plot.LogY = _yLog.Checked;
                _plot.AxisX = freq ? ThText.S("Frequency, Hz", "التردد، هرتز", "Частота, Гц")
                                   : ThText.S("Period, sec", "الدور، ثانية", "Период, с");
                _plot.AxisY = ThText.S("Pseudo Spectral Acceleration, PSA", "التسارع الطيفي الزائف", "Псевдоспектральное ускорение");
                _plot.SetSeries(curves, true);

                // No value passed those tests, so max is still MinValue and the status line is
                // cleared.
                if (max == double.MinValue)
                {
                    _frozenStatus = "";
                }
                else
                {
                    // Shows the abscissa and PSA of each extreme, both formatted by
                    // TimeHistory.Format.
                    _frozenStatus = "Max: (" + TimeHistory.Format(argMax) + ", " + TimeHistory.Format(max) + ");  "
                                  + "Min: (" + TimeHistory.Format(argMin) + ", " + TimeHistory.Format(min) + ")";
                }
                _status.Text = _frozenStatus;
            }
            finally
            {
                Cursor = Cursors.Default;
                UseWaitCursor = false;
            }
        }

        // 101 abscissas, by period or by frequency
        private static void BuildAxis(double tmax, double dt, bool frequency, bool log,
                                      out double[] periods, out double[] axis)
        {
            // Index i runs 0..100, so linear axes step by 1/100 of their span: with tmax 40,
            // periods are 0, 0.4, 0.8, ..., 40.
            periods = new double[101];
            axis = new double[101];

            if (!frequency)
            {
                if (!log)
                {
                    // From period 0 to tmax.
                    periods[0] = 0.0;
                    // The first linear period is exactly 0.
                    axis[0] = 0.0;
                    for (int i = 1; i < 101; i++)
                    {
                        double v = tmax * i / 100.0;
                        periods[i] = v;
                        axis[i] = v;
                    }
                }
                else
                {
                    // Start at 0.05 s, or tmax / 20 for short spans.
                    double lo = 0.05;
                    // A log scale needs a positive start: 0.05 s is used unless tmax is at or
                    // below it, then tmax / 20 (0.002 for tmax 0.04), and 0.01 if that is not
                    // positive.
                    if (lo >= tmax) lo = tmax / 20.0;
                    if (lo <= 0) lo = 0.01;
                    double l0 = Math.Log(lo);
                    double l1 = Math.Log(tmax);
                    for (int i = 0; i < 101; i++)
                    {
                        // Equal steps in ln T: from 0.05 to 40 each point is about 1.069 times the
                        // one before.
                        double v = Math.Exp(l0 + (l1 - l0) * i / 100.0);
                        periods[i] = v;
                        axis[i] = v;
                    }
                }
            }
            else
            {
                // fmax = from the smallest time step, capped at 50 Hz.
                double fmax = 20.0;
                // fmax is half the inverse of the smallest step, capped at 50 Hz: dt 0.01 gives 50
                // and dt 0.02 gives 25. With no positive step it stays 20 Hz, and it is never
                // below 1 Hz.
                if (dt > 0) fmax = Math.Min(50.0, 0.5 / dt);
                if (fmax < 1.0) fmax = 1.0;

                // fmin is the inverse of tmax, e.g. 0.025 Hz for 40 s; if it is not below fmax it
                // becomes fmax / 20.
                double fmin = 1.0 / tmax;
                if (fmin <= 0 || fmin >= fmax) fmin = fmax / 20.0;

                if (!log)
                {
                    for (int i = 0; i < 101; i++)
                    {
                        // Frequency axes start at fmin, not 0, so 1 / f stays finite; the first
                        // point is the longest period.
                        double f = fmin + (fmax - fmin) * i / 100.0;
                        axis[i] = f;
                        periods[i] = 1.0 / f;
                    }
                }
                else
                {
                    double a0 = Math.Log(fmin);
                    double a1 = Math.Log(fmax);
                    for (int i = 0; i < 101; i++)
                    {
                        // Equal steps in ln f; periods then run from longest to shortest along the
                        // axis.
                        double f = Math.Exp(a0 + (a1 - a0) * i / 100.0);
                        axis[i] = f;
                        periods[i] = 1.0 / f;
                    }
                }
            }
        }

        // PSA at one ratio, widened over the band about each period
        private static double[] OneCurve(double[] time, double[] acc, double[] periods, double zeta, double band)
        {
            double[] y = new double[periods.Length];
            for (int i = 0; i < periods.Length; i++)
            {
                // Widening takes, at each period T, the largest PSA among T, T(1 - band) and T(1 +
                // band): with band 0.10 and T 1 s it compares 0.9, 1.0 and 1.1 s. Period 0 is not
                // widened.
                double T = periods[i];
                double psa = TimeHistory.PseudoSpectralAcceleration(time, acc, T, zeta);

                if (band > 0 && T > 0)
                {
                    double lo = TimeHistory.PseudoSpectralAcceleration(time, acc, T * (1.0 - band), zeta);
                    double hi = TimeHistory.PseudoSpectralAcceleration(time, acc, T * (1.0 + band), zeta);
                    if (lo > psa) psa = lo;
                    if (hi > psa) psa = hi;
                }
                y[i] = psa;
            }
            return y;
        }

        // Combines the per-history curves: selected, envelope, median, mean or mean plus k standard deviations
        private double[] Combine(List<double[]> curves, double k)
        {
            // All curves come from the same periods array and so share one length; the list must
            // hold at least one curve.
            int n = curves[0].Length;
            double[] y = new double[n];
            int m = curves.Count;

            for (int i = 0; i < n; i++)
            {
                // Single-history mode, or an envelope over one history, takes the first curve as
                // is; with m equal to 1 the envelope loop adds nothing.
                if (_sel.Checked || (m == 1 && _env.Checked))
                {
                    y[i] = curves[0][i];
                    if (_env.Checked)
                        for (int j = 1; j < m; j++)
                            if (curves[j][i] > y[i]) y[i] = curves[j][i];
                    continue;
                }

                // Envelope: pointwise maximum over the histories.
                if (_env.Checked)
                {
                    double best = curves[0][i];
                    for (int j = 1; j < m; j++) if (curves[j][i] > best) best = curves[j][i];
                    y[i] = best;
                    continue;
                }

                // Median at each abscissa: for m 3 the middle sorted value, for m 4 the mean of
                // the 2nd and 3rd.
                if (_median.Checked)
                {
                    double[] v = new double[m];
                    for (int j = 0; j < m; j++) v[j] = curves[j][i];
                    Array.Sort(v);
                    if (m % 2 == 1) y[i] = v[m / 2];
                    else y[i] = 0.5 * (v[m / 2 - 1] + v[m / 2]);
                    continue;
                }

                // mean / mean plus k sigma
                double sum = 0;
                // Plain mean; it is also used in mean plus k sigma mode when there is one history,
                // since a standard deviation needs at least two.
                for (int j = 0; j < m; j++) sum += curves[j][i];
                double mean = sum / m;

                if (_mean.Checked || m < 2)
                {
                    y[i] = mean;
                    continue;
                }

                double ss = 0;
                for (int j = 0; j < m; j++)
                {
                    double d = curves[j][i] - mean;
                    ss += d * d;
                }
                // Sample standard deviation with m - 1: values 1, 2, 3 give mean 2 and sd 1, so
                // with k 1 the plotted value is 3.
                double sd = Math.Sqrt(ss / (m - 1));

                y[i] = mean + k * sd;
            }
            return y;
        }

        // Rounds the duration up to the next step
        private static double NiceCeiling(double duration)
        {
            // A zero or negative duration gives a 1 s span.
            if (duration <= 0) return 1.0;
            double[] steps = { 1.0, 2.0, 5.0, 10.0, 20.0, 40.0, 60.0, 100.0, 200.0 };
            // Returns the first step not below the duration, with 1e-9 slack for rounding: 3 gives
            // 5 and 23.4 gives 40.
            for (int i = 0; i < steps.Length; i++)
                if (steps[i] + 1e-9 >= duration) return steps[i];
            // Durations above 200 are returned unchanged, e.g. 250 stays 250.
            return duration;
        }
    }
}
