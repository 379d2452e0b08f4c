/*
 * Edits a spectrally matched acceleration history in a dialog. The user picks a target spectrum, a
 * reference history and two unit choices. Compute then derives up to three response spectra, and
 * PaintSeries draws the chosen curves beside the reference and matched histories. Input handlers
 * set _dirty and call Draw, which recomputes only while _dirty is true and then repaints.
 * Plot-option radios only repaint. The Match button writes a frequency-domain match into _fn, and
 * OK or Convert check the name, copy the selections into _fn and close with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    // The dialog draws the two spectra next to the two histories.
    public class TimeHistoryMatchForm : Form
    {
        /// <summary>
        /// Draft index that the reference list, reference lookup and name check all skip, so the
        /// history being edited is never offered as its own reference and its current name never
        /// counts as taken.
        /// </summary>
        private readonly int _exclude;
        /// <summary>
        /// Object returned by function.Clone(); every handler reads and writes it, and Function
        /// exposes it.
        /// </summary>
        private readonly ThFunction _fn;
        private readonly Label _nameLabel;
        private readonly TextBox _name;
        private readonly GroupBox _methodGroup;
        private readonly RadioButton _freq;
        private readonly RadioButton _time;
        private readonly GroupBox _inputGroup;
        private readonly Label _lTarget;
        private readonly Label _lRef;
        private readonly Label _lSpecUnit;
        private readonly Label _lHistUnit;
        private readonly ComboBox _target;
        private readonly ComboBox _reference;
        private readonly ComboBox _specUnit;
        private readonly ComboBox _histUnit;
        private readonly GroupBox _specGroup;
        private readonly GroupBox _histGroup;
        private readonly TimeHistoryPlot _specPlot;
        private readonly TimeHistoryPlot _histPlot;
        private readonly TextBox _specRead;
        private readonly TextBox _histRead;
        private readonly GroupBox _axesGroup;
        private readonly GroupBox _specOptGroup;
        private readonly GroupBox _histOptGroup;
        private readonly GroupBox _actionGroup;
        private readonly RadioButton _xyLin;
        private readonly RadioButton _xLinYLog;
        private readonly RadioButton _xLogYLin;
        private readonly RadioButton _xLogYLog;
        private readonly RadioButton _specRef;
        private readonly RadioButton _specMatch;
        private readonly RadioButton _specBoth;
        private readonly RadioButton _histRef;
        private readonly RadioButton _histMatch;
        private readonly RadioButton _histBoth;
        private readonly Button _params;
        private readonly Button _match;
        private readonly Button _freqContent;
        private readonly Button _convert;
        private readonly Button _ok;
        private readonly Button _cancel;
        public ThFunction Function => _fn;
        /// <summary>
        /// Starts true, and combo selections made during construction fire no handlers, so the
        /// first Draw happens in OnShown.
        /// </summary>
        private bool _dirty = true;
        /// <summary>
        /// Reference history from the last Compute, with values in the selected history unit; empty
        /// when no reference loaded.
        /// </summary>
        private System.Collections.Generic.List<double> _refT = new System.Collections.Generic.List<double>();
        private System.Collections.Generic.List<double> _refV = new System.Collections.Generic.List<double>();
        /// <summary>
        /// Period and ordinate arrays for the target, reference and matched curves; an empty pair
        /// means that curve is skipped, since PaintSeries needs more than one point.
        /// </summary>
        private double[] _tgtP = new double[0];
        private double[] _tgtSa = new double[0];
        private double[] _refP = new double[0];
        private double[] _refSa = new double[0];
        private double[] _matP = new double[0];
        private double[] _matSa = new double[0];
        /// <summary>
        /// Damping taken from the target spectrum; the reference and matched spectra use it too so
        /// the curves are comparable, and 0.05 stays when no target loads.
        /// </summary>
        private double _zeta = 0.05;

        public TimeHistoryMatchForm(ThFunction function, int excludeDraftIndex)
        {
            _fn = function.Clone();
            _exclude = excludeDraftIndex;
            // The negated comparisons also catch NaN; for example FreqMin 0 and FreqMax 50 become
            // 0.01 and 50, while FreqMin 5 and FreqMax 2 become 5 and 100.
            if (!(_fn.FreqMin > 0)) _fn.FreqMin = 0.01;
            if (!(_fn.FreqMax > _fn.FreqMin)) _fn.FreqMax = 100.0;
            // Unit codes are kept to 0 or 1, matching combo indices 0 (g) and 1 (m/s²); any other
            // code becomes 0.
            if (_fn.SpecUnit != 1) _fn.SpecUnit = 0;
            if (_fn.HistUnit != 1) _fn.HistUnit = 0;

            AutoScaleMode = AutoScaleMode.Font;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(1024, 616);

            _nameLabel = new Label(); _nameLabel.AutoSize = true; _nameLabel.Location = new Point(200, 12);
            _name = new TextBox(); _name.Location = new Point(470, 8); _name.Size = new Size(240, 20);
            _name.Text = _fn.Name ?? "";

            _methodGroup = new GroupBox(); _methodGroup.Location = new Point(8, 36); _methodGroup.Size = new Size(1008, 52);
            _freq = new RadioButton(); _freq.AutoSize = true; _freq.Location = new Point(16, 22); _freq.Checked = true;
            _time = new RadioButton(); _time.AutoSize = true; _time.Location = new Point(490, 22);
            _methodGroup.Controls.Add(_freq); _methodGroup.Controls.Add(_time);

            _inputGroup = new GroupBox(); _inputGroup.Location = new Point(8, 92); _inputGroup.Size = new Size(1008, 100);
            _lTarget = LabelAt(12, 22, 188, 32); _lRef = LabelAt(12, 58, 188, 32);
            _lSpecUnit = LabelAt(520, 16, 280, 28); _lHistUnit = LabelAt(520, 54, 280, 28);
            _target = ComboAt(204, 26, 200); _reference = ComboAt(204, 60, 200);
            _specUnit = ComboAt(810, 26, 170); _histUnit = ComboAt(810, 60, 170);
            Button bTarget = InfoButton(410, 25), bRef = InfoButton(410, 59);
            bTarget.Click += delegate { Msg(TargetInfo()); };
            bRef.Click += delegate { Msg(ReferenceInfo()); };
            _inputGroup.Controls.AddRange(new Control[] { _lTarget, _target, bTarget, _lRef, _reference, bRef, _lSpecUnit, _specUnit, _lHistUnit, _histUnit });

            _specGroup = new GroupBox(); _specGroup.Location = new Point(8, 198); _specGroup.Size = new Size(500, 248);
            _specPlot = new TimeHistoryPlot(); _specPlot.Location = new Point(8, 18); _specPlot.Size = new Size(484, 198);
            _specRead = Readout(8, 220, 484);
            // Hover text from each plot goes to the read-only box below it, with null shown as
            // empty.
            _specPlot.HoverChanged += delegate(object s, string text) { _specRead.Text = text ?? ""; };
            _specGroup.Controls.Add(_specPlot);
            _specGroup.Controls.Add(_specRead);

            _histGroup = new GroupBox(); _histGroup.Location = new Point(516, 198); _histGroup.Size = new Size(500, 248);
            _histPlot = new TimeHistoryPlot(); _histPlot.Location = new Point(8, 18); _histPlot.Size = new Size(484, 198);
            _histRead = Readout(8, 220, 484);
            _histPlot.HoverChanged += delegate(object s, string text) { _histRead.Text = text ?? ""; };
            _histGroup.Controls.Add(_histPlot);
            _histGroup.Controls.Add(_histRead);

            _axesGroup = GroupAt(8, 452, 230, 112);
            _xyLin = RadioAt(10, 16); _xLinYLog = RadioAt(10, 36); _xLogYLin = RadioAt(10, 56); _xLogYLog = RadioAt(10, 76);
            _xyLin.Checked = true;
            _axesGroup.Controls.AddRange(new Control[] { _xyLin, _xLinYLog, _xLogYLin, _xLogYLog });

            _specOptGroup = GroupAt(244, 452, 246, 112);
            _specRef = RadioAt(10, 20); _specMatch = RadioAt(10, 46); _specBoth = RadioAt(10, 72);
            _specRef.Checked = true;
            _specOptGroup.Controls.AddRange(new Control[] { _specRef, _specMatch, _specBoth });

            _histOptGroup = GroupAt(496, 452, 250, 112);
            _histRef = RadioAt(10, 20); _histMatch = RadioAt(10, 46); _histBoth = RadioAt(10, 72);
            _histRef.Checked = true;
            _histOptGroup.Controls.AddRange(new Control[] { _histRef, _histMatch, _histBoth });

            _actionGroup = GroupAt(752, 452, 264, 112);
            _params = Command(48, 16); _match = Command(48, 45); _freqContent = Command(48, 74);
            _params.Click += delegate { EditParameters(); };
            _match.Click += delegate { DoMatch(); };
            _freqContent.Click += delegate { ShowFrequency(); };
            // Fourier content needs at least four matched points; PaintSeries re-evaluates this
            // after every repaint.
            _freqContent.Enabled = _fn.Time.Count >= 4;
            _actionGroup.Controls.AddRange(new Control[] { _params, _match, _freqContent });

            _ok = Small(420, 584); _cancel = Small(504, 584); _convert = Command(848, 584);
            _ok.Click += delegate { Accept(); };
            // Cancel only sets the dialog result; _fn may already hold matched values or rescaled
            // units.
            _cancel.DialogResult = DialogResult.Cancel;
            _convert.Click += delegate { ConvertToUser(); };
            CancelButton = _cancel;

            Controls.AddRange(new Control[] { _nameLabel, _name, _methodGroup, _inputGroup,
                _specGroup, _histGroup, _axesGroup, _specOptGroup, _histOptGroup, _actionGroup,
                _ok, _cancel, _convert });

            // Handlers are attached only after FillCombos sets the initial selections, so those
            // selections do not trigger Draw before the form is shown.
            ApplyText();
            FillCombos();
            _freq.CheckedChanged += delegate { OnMethod(); };
            _time.CheckedChanged += delegate { OnMethod(); };
            _specUnit.SelectedIndexChanged += delegate { OnSpecUnit(); };
            _histUnit.SelectedIndexChanged += delegate { OnHistUnit(); };
            _reference.SelectedIndexChanged += delegate { OnReference(); };
            _target.SelectedIndexChanged += delegate { OnTarget(); };
            _xyLin.CheckedChanged += delegate { OnAxes(); };
            _xLinYLog.CheckedChanged += delegate { OnAxes(); };
            _xLogYLin.CheckedChanged += delegate { OnAxes(); };
            _xLogYLog.CheckedChanged += delegate { OnAxes(); };
            _specRef.CheckedChanged += delegate { PaintSeries(); };
            _specMatch.CheckedChanged += delegate { PaintSeries(); };
            _specBoth.CheckedChanged += delegate { PaintSeries(); };
            _histRef.CheckedChanged += delegate { PaintSeries(); };
            _histMatch.CheckedChanged += delegate { PaintSeries(); };
            _histBoth.CheckedChanged += delegate { PaintSeries(); };

            OnMethod();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Computation waits until the window is visible, so the wait cursor appears on a shown
            // form.
            if (_dirty) Draw();
        }

        /// <summary>
        /// Each caption is passed to ThText.S as English, Arabic and Russian text. The method ends
        /// with OnMethod so the action group title follows the same choice, but the unit combo
        /// items keep the text they got in FillCombos.
        /// </summary>
        public void ApplyText()
        {
            Text = ThText.S("Time History Matched to Response Spectrum", "سجل زمني مطابق لطيف الاستجابة", "История, согласованная со спектром");
            _nameLabel.Text = ThText.S("Time History Function Name", "اسم وظيفة السجل الزمني", "Имя функции истории");
            _methodGroup.Text = ThText.S("Method to Use for Spectral Matching", "طريقة المطابقة الطيفية", "Метод спектрального согласования");
            _freq.Text = ThText.S("Spectral Matching in Frequency Domain", "المطابقة الطيفية في مجال التردد", "Согласование в частотной области");
            _time.Text = ThText.S("Spectral Matching in Time Domain", "المطابقة الطيفية في المجال الزمني", "Согласование во временной области");
            _inputGroup.Text = ThText.S("Choose Input Response Spectrum and Reference Time History", "اختيار طيف الاستجابة والسجل المرجعي", "Целевой спектр и исходная история");
            _lTarget.Text = ThText.S("Target Response Spectrum", "طيف الاستجابة الهدف", "Целевой спектр реакции");
            _lRef.Text = ThText.S("Reference Acceleration Time History", "سجل التسارع المرجعي", "Исходная акселерограмма");
            _lSpecUnit.Text = ThText.S("Response Spectrum Acceleration Units", "وحدات تسارع طيف الاستجابة", "Единицы спектра реакции");
            _lHistUnit.Text = ThText.S("Time History Acceleration Units", "وحدات تسارع السجل الزمني", "Единицы акселерограммы");
            _specGroup.Text = ThText.S("Target/Matched Response Spectrum", "طيف الاستجابة الهدف / المطابق", "Целевой / согласованный спектр");
            _histGroup.Text = ThText.S("Reference/Spectrally Matched Acceleration Time History", "سجل التسارع المرجعي / المطابق", "Исходная / согласованная акселерограмма");
            _axesGroup.Text = ThText.S("Resp. Spec. Plot Axes Options", "محاور رسم الطيف", "Оси спектра");
            _xyLin.Text = "X Lin - Y Lin"; _xLinYLog.Text = "X Lin - Y Log"; _xLogYLin.Text = "X Log - Y Lin"; _xLogYLog.Text = "X Log - Y Log";
            _specOptGroup.Text = ThText.S("Response Spectrum Plot Options", "خيارات رسم الطيف", "График спектра");
            _specRef.Text = ThText.S("Plot for Reference Time History", "رسم السجل المرجعي", "Спектр исходной");
            _specMatch.Text = ThText.S("Plot for Matched Time History", "رسم السجل المطابق", "Спектр согласованной");
            _specBoth.Text = ThText.S("Plot for Both Time Histories", "رسم السجلين معاً", "Оба спектра");
            _histOptGroup.Text = ThText.S("Time History Plot Options", "خيارات رسم السجل", "График истории");
            _histRef.Text = ThText.S("Plot Reference Time History", "رسم السجل المرجعي", "Исходная история");
            _histMatch.Text = ThText.S("Plot Matched Time History", "رسم السجل المطابق", "Согласованная история");
            _histBoth.Text = ThText.S("Plot Both Time Histories", "رسم السجلين معاً", "Обе истории");
            _params.Text = ThText.S("Set Matching Parameters", "ضبط معاملات المطابقة", "Параметры согласования");
            _match.Text = ThText.S("Match Time History", "مطابقة السجل الزمني", "Согласовать историю");
            _freqContent.Text = ThText.S("Show Frequency Content", "إظهار المحتوى الترددي", "Частотный состав");
            _convert.Text = ThText.S("Convert to User Defined", "تحويل إلى تعريف المستخدم", "Преобразовать в пользовательскую");
            _ok.Text = ThText.S("OK", "موافق", "ОК");
            _cancel.Text = ThText.S("Cancel", "إلغاء", "Отмена");
            _specPlot.EmptyText = ThText.S("No spectrum", "لا يوجد طيف", "Нет спектра");
            _histPlot.EmptyText = ThText.S("No time history", "لا يوجد سجل", "Нет истории");
            OnMethod();
        }

        /// <summary>
        /// The target list takes Spectrum.Name entries 1 through Spectrum.Number, bounded by the
        /// array length and skipping blank names. The reference list always starts with Program
        /// Default and then lists drafts. Each list is preselected by exact name, falling back to
        /// its first item.
        /// </summary>
        private void FillCombos()
        {
            _target.Items.Clear();
            int n = Spectrum.Number;
            // Index 0 of Spectrum.Name is never listed.
            if (Spectrum.Name != null)
                for (int i = 1; i <= n && i < Spectrum.Name.Length; i++)
                    if (!string.IsNullOrEmpty(Spectrum.Name[i])) _target.Items.Add(Spectrum.Name[i]);
            SelectExact(_target, _fn.TargetSpectrum);

            _reference.Items.Clear();
            _reference.Items.Add("Program Default");
            for (int i = 0; i < TimeHistory.DraftCount; i++)
            {
                if (i == _exclude) continue;
                string name = TimeHistory.DraftName(i);
                // Blank drafts and drafts named Program Default (any letter case) are left out, so
                // the built-in entry appears once.
                if (name.Length == 0 || string.Equals(name, "Program Default", StringComparison.OrdinalIgnoreCase)) continue;
                _reference.Items.Add(name);
            }
            SelectExact(_reference, string.IsNullOrEmpty(_fn.ReferenceName) ? "Program Default" : _fn.ReferenceName);

            _specUnit.Items.Clear(); _histUnit.Items.Clear();
            string g = ThText.S("g Units", "وحدات g", "Единицы g");
            _specUnit.Items.Add(g); _specUnit.Items.Add("m/s²");
            _histUnit.Items.Add(g); _histUnit.Items.Add("m/s²");
            // Index order must stay g then m/s², because UnitIndex and the unit codes rely on it.
            _specUnit.SelectedIndex = _fn.SpecUnit == 1 ? 1 : 0;
            _histUnit.SelectedIndex = _fn.HistUnit == 1 ? 1 : 0;
        }

        private void OnMethod()
        {
            // Also reached through ApplyText; the guard keeps it harmless if the action group does
            // not exist yet.
            if (_actionGroup == null) return;
            _actionGroup.Text = _time.Checked
                ? ThText.S("Time-Domain Spectral Matching", "المطابقة في المجال الزمني", "Согласование во времени")
                : ThText.S("Frequency-Domain Spectral Matching", "المطابقة في مجال التردد", "Согласование в частотах");
        }

        /// <summary>
        /// Switching the axes only changes scaling and invalidates the spectrum plot, so no
        /// spectrum is recomputed.
        /// </summary>
        private void OnAxes()
        {
            if (_specPlot == null) return;
            _specPlot.LogX = _xLogYLin.Checked || _xLogYLog.Checked;
            _specPlot.LogY = _xLinYLog.Checked || _xLogYLog.Checked;
            _specPlot.Invalidate();
        }

        /// <summary>
        /// A new target or reference changes the spectra, so both handlers mark the data dirty and
        /// recompute at once.
        /// </summary>
        private void OnTarget() { _fn.TargetSpectrum = Selected(_target); _dirty = true; Draw(); }
        private void OnReference() { _fn.ReferenceName = Selected(_reference); _dirty = true; Draw(); }

        /// <summary>
        /// Only the unit code changes here; TryScaledSpectrum receives both unit codes in Compute
        /// and does the scaling there.
        /// </summary>
        private void OnSpecUnit()
        {
            int u = UnitIndex(_specUnit);
            if (u == _fn.SpecUnit) return;
            _fn.SpecUnit = u;
            _dirty = true;
            Draw();
        }

        // The history is stored in its own unit, so change that too.
        private void OnHistUnit()
        {
            int u = UnitIndex(_histUnit);
            if (u == _fn.HistUnit) return;
            // Factor from the old unit to the new one. Updating HistUnit afterwards makes a later
            // switch back use the reverse factor, and a factor of exactly 1 skips the loop.
            double k = TimeHistory.UnitScale(_fn.HistUnit, u);
            if (k != 1.0)
                for (int i = 0; i < _fn.Value.Count; i++) _fn.Value[i] *= k;
            _fn.HistUnit = u;
            _dirty = true;
            Draw();
        }

        // Recomputes the three spectra when needed and redraws.
        private void Draw()
        {
            if (_dirty)
            {
                // The finally block restores the cursors even if Compute throws; _dirty then stays
                // true, so the next Draw tries again.
                UseWaitCursor = true; Cursor = Cursors.WaitCursor;
                try { Compute(); _dirty = false; }
                finally { UseWaitCursor = false; Cursor = Cursors.Default; }
            }
            PaintSeries();
        }

        private void Compute()
        {
            // Every result is cleared first, so a step that fails leaves its curve empty rather
            // than showing data from an earlier selection.
            _tgtP = new double[0]; _tgtSa = new double[0];
            _refP = new double[0]; _refSa = new double[0];
            _matP = new double[0]; _matSa = new double[0];
            _refT = new System.Collections.Generic.List<double>();
            _refV = new System.Collections.Generic.List<double>();
            _zeta = 0.05;

            double[] p, sa; double z;
            // Both unit codes are passed in, and PaintSeries labels the Sa axis with the history
            // unit.
            if (TimeHistory.TryScaledSpectrum(Selected(_target), UnitIndex(_specUnit),
                                               UnitIndex(_histUnit), out p, out sa, out z))
            {
                _tgtP = p; _tgtSa = sa; _zeta = z;
            }

            System.Collections.Generic.List<double> time, value;
            if (LoadReference(out time, out value))
            {
                _refT = time; _refV = value;
                double[] rp, rsa;
                // The reference spectrum uses the target's damping and the function's frequency
                // range, so a range change requires recomputation.
                if (TimeHistory.HistorySpectrum(time, value, _zeta, _fn.FreqMin, _fn.FreqMax, out rp, out rsa))
                { _refP = rp; _refSa = rsa; }
            }

            // A matched spectrum is computed only when both time and value lists hold at least
            // four points.
            if (_fn.Time.Count >= 4 && _fn.Value.Count >= 4)
            {
                double[] mp, msa;
                if (TimeHistory.HistorySpectrum(_fn.Time, _fn.Value, _zeta, _fn.FreqMin, _fn.FreqMax, out mp, out msa))
                { _matP = mp; _matSa = msa; }
            }
        }

        /// <summary>
        /// The target curve appears whenever it has more than one point; the reference and matched
        /// curves follow the option radios. The second SetSeries argument is true only when more
        /// than one curve is drawn. Both readouts are cleared because their hover text refers to
        /// the previous series.
        /// </summary>
        private void PaintSeries()
        {
            string g = UnitIndex(_histUnit) == 1 ? "m/s²" : "g";
            _specPlot.AxisX = ThText.S("Period (s)", "الدور (ث)", "Период (с)");
            _specPlot.AxisY = "Sa (" + g + ")";
            // The log flags are set again here so a repaint always matches the axis radios, even
            // without OnAxes.
            _specPlot.LogX = _xLogYLin.Checked || _xLogYLog.Checked;
            _specPlot.LogY = _xLinYLog.Checked || _xLogYLog.Checked;

            _histPlot.AxisX = ThText.S("Time (s)", "الزمن (ث)", "Время (с)");
            _histPlot.AxisY = ThText.S("Acceleration", "التسارع", "Ускорение") + " (" + g + ")";
            _histPlot.LogX = false; _histPlot.LogY = false;

            List<TimeHistorySeries> specSeries = new List<TimeHistorySeries>();
            if (_tgtP.Length > 1)
                specSeries.Add(Series(ThText.S("Target", "الهدف", "Цель"), Color.Black, _tgtP, _tgtSa));
            if ((_specRef.Checked || _specBoth.Checked) && _refP.Length > 1)
                specSeries.Add(Series(ThText.S("Reference", "المرجعي", "Исходный"), Color.Blue, _refP, _refSa));
            if ((_specMatch.Checked || _specBoth.Checked) && _matP.Length > 1)
                specSeries.Add(Series(ThText.S("Matched", "المطابق", "Согласованный"), Color.Red, _matP, _matSa));
            _specPlot.SetSeries(specSeries, specSeries.Count > 1);
            _specRead.Text = "";

            List<TimeHistorySeries> histSeries = new List<TimeHistorySeries>();
            if ((_histRef.Checked || _histBoth.Checked) && _refT.Count > 1)
                histSeries.Add(Series(ThText.S("Reference", "المرجعي", "Исходный"), Color.Blue, _refT, _refV));
            // The count check uses Time only, and Series truncates to the shorter of Time and
            // Value.
            if ((_histMatch.Checked || _histBoth.Checked) && _fn.Time.Count > 1)
                histSeries.Add(Series(ThText.S("Matched", "المطابق", "Согласованный"), Color.Red, _fn.Time, _fn.Value));
            _histPlot.SetSeries(histSeries, histSeries.Count > 1);
            _histRead.Text = "";

            _freqContent.Enabled = _fn.Time.Count >= 4;
        }

        /// <summary>
        /// Returns new, non-null lists, and returns true only when at least four time points were
        /// loaded. An empty selection or Program Default loads the built-in record and scales it
        /// from g (code 0) to the selected history unit. A named draft is found case-insensitively,
        /// skipping the excluded index, and copied without scaling. An unknown name returns false.
        /// </summary>
        private bool LoadReference(out System.Collections.Generic.List<double> time, out System.Collections.Generic.List<double> value)
        {
            time = new System.Collections.Generic.List<double>();
            value = new System.Collections.Generic.List<double>();
            string name = Selected(_reference);
            if (name.Length == 0 || string.Equals(name, "Program Default", StringComparison.OrdinalIgnoreCase))
            {
                TimeHistory.FillProgramDefault(time, value);
                // Program Default is in g.
                double k = TimeHistory.UnitScale(0, UnitIndex(_histUnit));
                if (k != 1.0) for (int i = 0; i < value.Count; i++) value[i] *= k;
                return time.Count >= 4;
            }
            for (int i = 0; i < TimeHistory.DraftCount; i++)
            {
                if (i == _exclude) continue;
                if (!string.Equals(TimeHistory.DraftName(i), name, StringComparison.OrdinalIgnoreCase)) continue;
                TimeHistory.CopySeries(TimeHistory.GetDraft(i), time, value);
                return time.Count >= 4;
            }
            return false;
        }

        private void EditParameters()
        {
            // The dialog receives the current range and whether time-domain matching is selected;
            // cancelling leaves the range unchanged.
            using (MatchRangeForm dlg = new MatchRangeForm(_fn.FreqMin, _fn.FreqMax, _time.Checked))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _fn.FreqMin = dlg.FreqMin; _fn.FreqMax = dlg.FreqMax;
                // The reference and matched spectra depend on the range, so they are recomputed.
                _dirty = true; Draw();
            }
        }

        private void DoMatch()
        {
            // Selecting the time-domain method only shows an explanation and returns, so _fn is
            // left unchanged.
            if (_time.Checked)
            {
                Msg(ThText.S("Time-domain matching adds wavelets (Lilhanand and Abrahamson). That method is not in this program, and no approximate record is generated. Frequency-domain matching scales the Fourier amplitudes and keeps the phase of the reference record.",
                              "المطابقة في المجال الزمني تضيف مويجات (ليلهاناند وأبراهامسون). هذه الطريقة غير مضمنة في البرنامج، ولن يُنتج سجل تقريبي. المطابقة المتوفرة تقيس مطالات فورييه وتُبقي طور السجل المرجعي.",
                              "Согласование во времени добавляет вейвлеты (Лилхананд и Абрахамсон). Этого метода в программе нет, и приближённая запись не строится. Доступный метод меняет амплитуды Фурье и сохраняет фазу исходной записи."));
                return;
            }
            // The reference list always contains Program Default, so in practice this catches an
            // empty target list.
            if (_target.SelectedItem == null || _reference.SelectedItem == null)
            {
                Msg(ThText.S("Choose a target spectrum and a reference history.", "اختر طيف الهدف والسجل المرجعي.", "Выберите целевой спектр и исходную историю."));
                return;
            }
            if (!(_fn.FreqMin > 0) || !(_fn.FreqMax > _fn.FreqMin))
            {
                Msg(ThText.S("The frequency range is not valid.", "مجال التردد غير صالح.", "Диапазон частот неверен."));
                return;
            }

            System.Collections.Generic.List<double> time, value;
            if (!LoadReference(out time, out value))
            {
                Msg(ThText.S("The reference history needs at least four points.", "السجل المرجعي يحتاج أربع نقاط على الأقل.", "Исходной истории нужны хотя бы четыре точки."));
                return;
            }
            // The selections are copied into _fn before the match because MatchFrequency receives
            // _fn itself.
            _fn.TargetSpectrum = Selected(_target);
            _fn.ReferenceName = Selected(_reference);
            _fn.SpecUnit = UnitIndex(_specUnit);
            _fn.HistUnit = UnitIndex(_histUnit);

            // The reference is passed as a new ThFunction that carries only the loaded time and
            // value lists.
            ThFunction reference = new ThFunction();
            reference.Time = time; reference.Value = value;

            UseWaitCursor = true; Cursor = Cursors.WaitCursor;
            string result;
            try { result = TimeHistory.MatchFrequency(_fn, reference); }
            finally { UseWaitCursor = false; Cursor = Cursors.Default; }
            // MatchFrequency returns null on success and message text otherwise; only a success
            // recomputes the spectra.
            if (result != null) Msg(result);
            else { _dirty = true; Draw(); }
        }

        private void ShowFrequency()
        {
            // This uses the same four-point minimum that enables the button.
            if (_fn.Time.Count < 4) return;
            System.Collections.Generic.List<double> rt, rv;
            if (!LoadReference(out rt, out rv))
            {
                Msg(ThText.S("The reference history was not found.", "السجل المرجعي غير موجود.", "Исходная история не найдена."));
                return;
            }
            // The finally block restores the cursor before the modal chart dialog opens.
            UseWaitCursor = true; Cursor = Cursors.WaitCursor;
            double[] rf, ra, mf, ma;
            try
            {
                TimeHistory.FourierAmplitude(rt, rv, out rf, out ra);
                TimeHistory.FourierAmplitude(_fn.Time, _fn.Value, out mf, out ma);
            }
            finally { UseWaitCursor = false; Cursor = Cursors.Default; }
            using (FrequencyContentForm dlg = new FrequencyContentForm(rf, ra, mf, ma))
                dlg.ShowDialog(this);
        }

        // Keeps the matched values under a user name.
        private void ConvertToUser()
        {
            // StoreName runs before the point check, so a refused conversion still leaves the name
            // and selections written into _fn.
            if (!StoreName(false)) return;
            if (_fn.Time.Count < 2)
            {
                Msg(ThText.S("Match the history before converting it.", "طابق السجل قبل تحويله.", "Сначала согласуйте историю."));
                return;
            }
            // Type is set to 1 here, while Accept sets it to 8; both then close with OK.
            _fn.Type = 1;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void Accept()
        {
            if (!StoreName(true)) return;
            // Only two points are needed to close, fewer than the four that matching and spectra
            // require.
            if (_fn.Time.Count < 2)
            {
                Msg(ThText.S("Match the history before closing.", "طابق السجل قبل الإغلاق.", "Сначала согласуйте историю."));
                return;
            }
            _fn.Type = 8;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Rejects an empty name, the reserved Program Default name (any letter case) and any name
        /// another draft already uses. It then copies the name, both selections and both unit codes
        /// into _fn. With keepMatched it also sets Type to 8.
        /// </summary>
        private bool StoreName(bool keepMatched)
        {
            string name = _name.Text.Trim();
            if (name.Length == 0)
            {
                Msg(ThText.S("Enter a name.", "أدخل اسماً.", "Введите имя."));
                return false;
            }
            if (string.Equals(name, "Program Default", StringComparison.OrdinalIgnoreCase))
            {
                Msg(ThText.S("Program Default is the name of the built-in reference.", "Program Default اسم السجل المرجعي المدمج.", "Program Default — имя встроенной истории."));
                return false;
            }
            if (NameTaken(name))
            {
                Msg(ThText.S("That name is already used.", "هذا الاسم مستخدم.", "Это имя уже используется."));
                return false;
            }
            _fn.Name = name;
            _fn.TargetSpectrum = Selected(_target);
            _fn.ReferenceName = Selected(_reference);
            _fn.SpecUnit = UnitIndex(_specUnit);
            _fn.HistUnit = UnitIndex(_histUnit);
            if (keepMatched) _fn.Type = 8;
            return true;
        }

        /// <summary>
        /// The comparison ignores letter case, and the excluded index is skipped, so keeping the
        /// edited draft's own name passes.
        /// </summary>
        private bool NameTaken(string name)
        {
            for (int i = 0; i < TimeHistory.DraftCount; i++)
            {
                if (i == _exclude) continue;
                if (string.Equals(TimeHistory.DraftName(i), name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private static string TargetInfo()
        {
            return ThText.S("The matched record is adjusted toward this spectrum. An AMS spectrum is stored as a fraction of g, so leave the spectrum unit on g unless those ordinates were entered in m/s². Damping is the damping stored with the spectrum.",
                            "يُضبط السجل المطابق ليقترب من هذا الطيف. طيف البرنامج مخزن كجزء من g، فاترك وحدة الطيف على g إلا إذا أدخلت الإحداثيات بوحدة m/s². التخامد هو المخزن مع الطيف.",
                            "Запись подгоняется к этому спектру. Спектр AMS хранится в долях g, поэтому оставьте единицу спектра в g, если ординаты не введены в м/с². Демпфирование берётся из спектра.");
        }

        private static string ReferenceInfo()
        {
            return ThText.S("The phase of this accelerogram is kept. Program Default is a built-in seed in g, 30 s at 0.02 s. It is not the 1940 El Centro record. A history you defined is used with the numbers already stored; the unit box states how those numbers are read.",
                            "يُحفظ طور هذا السجل. Program Default سجل مدمج بوحدة g، مدته 30 ثانية وخطوته 0.02 ثانية، وليس سجل إل سنترو 1940. السجل الذي تعرفه يُستخدم بقيمه المخزنة، ومربع الوحدة يبين كيف تُقرأ هذه القيم.",
                            "Фаза этой акселерограммы сохраняется. Program Default — встроенная запись в g, 30 с с шагом 0.02 с. Это не Эль-Сентро 1940. Заданная история используется как сохранена; единица показывает, как читать числа.");
        }

        /// <summary>
        /// The box uses the form title as its caption and this form as its owner.
        /// </summary>
        private void Msg(string text)
        {
            MessageBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Returns an empty string when nothing is selected; LoadReference treats that as Program
        /// Default.
        /// </summary>
        private static string Selected(ComboBox box) { return box.SelectedItem == null ? "" : Convert.ToString(box.SelectedItem); }
        /// <summary>
        /// Any index other than 1, including -1 for no selection, maps to code 0 (g).
        /// </summary>
        private static int UnitIndex(ComboBox box) { return box.SelectedIndex == 1 ? 1 : 0; }

        /// <summary>
        /// Selects the item matching the name according to FindStringExact, or the first item when
        /// the name is empty or absent; an empty list is left untouched.
        /// </summary>
        private static void SelectExact(ComboBox box, string name)
        {
            if (box.Items.Count == 0) return;
            int index = -1;
            if (!string.IsNullOrEmpty(name)) index = box.FindStringExact(name);
            box.SelectedIndex = index >= 0 ? index : 0;
        }

        /// <summary>
        /// Copies only the shorter length into new arrays; for example, five times and four values
        /// give four points. Because the arrays are new, later in-place scaling of _fn.Value shows
        /// only after the next PaintSeries.
        /// </summary>
        private static TimeHistorySeries Series(string name, Color color, IList<double> x, IList<double> y)
        {
            int count = Math.Min(x.Count, y.Count);
            TimeHistorySeries s = new TimeHistorySeries();
            s.Name = name; s.Color = color;
            s.X = new double[count]; s.Y = new double[count];
            for (int i = 0; i < count; i++) { s.X[i] = x[i]; s.Y[i] = y[i]; }
            return s;
        }

        // ----- controls -----

        private static Label LabelAt(int x, int y, int w, int h)
        {
            Label l = new Label(); l.Location = new Point(x, y); l.Size = new Size(w, h);
            return l;
        }

        private static ComboBox ComboAt(int x, int y, int w)
        {
            ComboBox c = new ComboBox();
            // DropDownList allows only listed items to be picked, and the wider drop-down shows
            // long names in full.
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            c.Location = new Point(x, y); c.Size = new Size(w, 21);
            c.DropDownWidth = 280;
            return c;
        }

        private static Button InfoButton(int x, int y)
        {
            Button b = new Button(); b.Location = new Point(x, y); b.Size = new Size(23, 23);
            b.Text = "i"; b.UseVisualStyleBackColor = true;
            return b;
        }

        private static TextBox Readout(int x, int y, int w)
        {
            TextBox t = new TextBox(); t.Location = new Point(x, y); t.Size = new Size(w, 20);
            // Read-only, because these boxes only show plot hover text.
            t.ReadOnly = true;
            return t;
        }

        private static RadioButton RadioAt(int x, int y)
        {
            RadioButton r = new RadioButton(); r.AutoSize = true; r.Location = new Point(x, y);
            return r;
        }

        private static GroupBox GroupAt(int x, int y, int w, int h)
        {
            GroupBox g = new GroupBox(); g.Location = new Point(x, y); g.Size = new Size(w, h);
            return g;
        }

        private static Button Command(int x, int y)
        {
            Button b = new Button(); b.Location = new Point(x, y); b.Size = new Size(168, 23);
            b.UseVisualStyleBackColor = true;
            return b;
        }

        private static Button Small(int x, int y)
        {
            Button b = new Button(); b.Location = new Point(x, y); b.Size = new Size(72, 23);
            b.UseVisualStyleBackColor = true;
            return b;
        }
    }
}
