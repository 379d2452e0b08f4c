/*
 * Edits one time-history function in a modal dialog and returns the edited object through Function
 * when OK closes it. The constructor builds every control once. OnLoad fills them under _lock and
 * then calls ApplyType, which shows only the parameter widgets for _fn.Type, followed by
 * ShowPoints and UpdateGraph. Point data can change in four ways: parameter boxes regenerate
 * through TryApplyParameters, file options re-read through ReadFileOptions, the Add, Modify and
 * Delete buttons edit the Time and Value lists directly, and spectral matching runs through
 * DoMatch. Each successful change is followed by ShowPoints and then UpdateGraph. Accept checks
 * the name against the other drafts and the data for the current type before it sets
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MIBEZO {
    // =====================================================================
    // Time History Function Definition dialog.
    //
    //   [ Name field ]
    //   [ Left: parameters form ]  [ Right: table of points ] [ Add Modify Delete ]
    //   [ Plot of the history ]   [ Readout strip ] [ Display Graph ]
    //   [ OK ] [ Cancel ]
    // =====================================================================

    public class TimeHistoryEditorForm : Form {
        // ---- Working state ----
        private readonly ThFunction _fn;          // in/out function being edited
        /// <summary>
        /// Draft index skipped by NameTaken, FillCombos and DoMatch, so the function is never
        /// compared with, offered as, or matched against its own slot. A negative value equals no
        /// loop index, so every draft is then checked.
        /// </summary>
        private readonly int _exclude;            // draft slot to ignore for name checks
        /// <summary>
        /// While true, OnAnalyticChanged and LayoutParams return at once. Filling the boxes in
        /// OnLoad therefore neither regenerates the waveform nor relays out the form before
        /// ApplyType runs.
        /// </summary>
        private bool _lock;                       // suppress events during programmatic updates

        // ---- Top: name ----
        private readonly TextBox _name;

        // ---- Left panel: parameters ----
        private readonly GroupBox _params;
        private readonly Panel _paramBody;
        private readonly GroupBox _pointsGroup;
        private readonly Panel _editRow;          // Time / Value inputs for Add/Modify/Delete
        private readonly TextBox _timeBox;
        private readonly TextBox _valueBox;
        /// <summary>
        /// Rows are supplied on demand by OnVirtualItem. Editing never happens in the grid itself;
        /// it goes through _timeBox, _valueBox and the three buttons, which only types 1 and 7
        /// show.
        /// </summary>
        private readonly ListView _list;          // editable for User Defined
        private readonly Button _addPt;
        private readonly Button _modPt;
        private readonly Button _delPt;

        // ---- Right: plot ----
        private readonly TimeHistoryPlot _plot;
        private readonly TextBox _readout;
        private readonly Button _display;

        // ---- Bottom ----
        private readonly Button _ok;
        private readonly Button _cancel;

        // ---- Parameter widgets (reused layout, shown per type) ----
        private readonly Label _lPeriod;    private readonly TextBox _period;
        private readonly Label _lSteps;     private readonly TextBox _steps;
        private readonly Label _lCycles;    private readonly TextBox _cycles;
        private readonly Label _lAmp;       private readonly TextBox _amp;
        private readonly Label _lRamp;      private readonly TextBox _ramp;
        private readonly Label _lMax;       private readonly TextBox _max;
        private readonly Button _convert;
        // Function File (Type 0)
        private readonly Label _lFile;      private readonly TextBox _file;
        private readonly Button _browse;
        private readonly Button _viewFile;
        private readonly Label _lHeader;    private readonly TextBox _header;
        private readonly Label _lPrefix;    private readonly TextBox _prefix;
        private readonly Label _lPerLine;   private readonly TextBox _perLine;
        private readonly Panel _valueMode;
        private readonly RadioButton _pairs;
        private readonly RadioButton _equal;
        private readonly Label _lDt;        private readonly TextBox _dt;
        private readonly Panel _formatMode;
        private readonly RadioButton _free;
        private readonly RadioButton _fixed;
        private readonly Label _lWidth;     private readonly TextBox _width;
        // Spectral Matching (Type 8)
        private readonly Label _lTarget;    private readonly ComboBox _target;
        private readonly Label _lRef;       private readonly ComboBox _reference;
        private readonly Label _lFmin;      private readonly TextBox _fmin;
        private readonly Label _lFmax;      private readonly TextBox _fmax;
        private readonly Button _match;
        private readonly Label _matchNote;

        private readonly TableLayoutPanel _body;
        private readonly TableLayoutPanel _root;

        /// <summary>
        /// Returns the object made by Clone in the constructor. Edits are written to it as they
        /// happen, so it follows the dialog's state even when the dialog is closed with Cancel.
        /// </summary>
        public ThFunction Function { get { return _fn; } }

        /// <summary>
        /// Only creates, wires and arranges controls. No value is read from the function here
        /// except through Clone, and all boxes are filled later in OnLoad.
        /// </summary>
        public TimeHistoryEditorForm(ThFunction function, int excludeDraftIndex) {
            // Work on a copy so Cancel leaves the original untouched.
            _fn = function.Clone();
            _exclude = excludeDraftIndex;

            AutoScaleMode = AutoScaleMode.Font;           // keep layout stable at 150% DPI
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MinimumSize = new Size(880, 640);
            ClientSize = new Size(980, 700);

            // ---------- Name row ----------
            _name = new TextBox(); _name.Width = 280;

            // ---------- Parameters ----------
            _params = new GroupBox();
            _params.Text = "Parameters";
            _params.Dock = DockStyle.Fill;
            // AutoScroll lets the panel scroll when a tall layout, such as the file form with both
            // optional rows, exceeds the group's height.
            _paramBody = new Panel(); _paramBody.Dock = DockStyle.Fill; _paramBody.AutoScroll = true;
            _params.Controls.Add(_paramBody);

            // Boxes made with true raise OnAnalyticChanged on every keystroke, so types 2 to 7
            // redraw while the user types. The file and matching boxes below are made with false
            // and are read only by Display Graph, Browse, Convert, Match or OK.
            _period = NumBox(true); _steps = NumBox(true); _cycles = NumBox(true);
            _amp = NumBox(true); _ramp = NumBox(true); _max = NumBox(true);
            _lPeriod = Lab(); _lSteps = Lab(); _lCycles = Lab(); _lAmp = Lab();
            _lRamp = Lab(); _lMax = Lab();
            _convert = new Button(); _convert.Size = new Size(168, 23);
            _convert.UseVisualStyleBackColor = true;
            _convert.Click += delegate { ConvertToUser(); };

            _file = new TextBox(); _file.ReadOnly = true; _file.Width = 300;
            _browse = new Button(); _browse.Size = new Size(168, 23);
            _browse.UseVisualStyleBackColor = true;
            _browse.Click += delegate { Browse(); };
            _viewFile = new Button(); _viewFile.Size = new Size(168, 23);
            _viewFile.UseVisualStyleBackColor = true;
            _viewFile.Click += delegate { ViewFile(); };
            _header = NumBox(false); _prefix = NumBox(false); _perLine = NumBox(false);
            _dt = NumBox(false); _width = NumBox(false);
            _lFile = Lab(); _lHeader = Lab(); _lPrefix = Lab(); _lPerLine = Lab();
            _lDt = Lab(); _lWidth = Lab();
            // Each pair of radio buttons sits in its own panel, so pairs/equal and free/fixed are
            // two separate groups. Checking one button of a group never clears the other group.
            _valueMode = new Panel(); _valueMode.Width = 320; _valueMode.Height = 48;
            _pairs = new RadioButton(); _pairs.AutoSize = true; _pairs.Location = new Point(0, 0);
            _equal = new RadioButton(); _equal.AutoSize = true; _equal.Location = new Point(0, 22);
            _valueMode.Controls.Add(_pairs); _valueMode.Controls.Add(_equal);
            _formatMode = new Panel(); _formatMode.Width = 320; _formatMode.Height = 48;
            _free = new RadioButton(); _free.AutoSize = true; _free.Location = new Point(0, 0);
            _fixed = new RadioButton(); _fixed.AutoSize = true; _fixed.Location = new Point(0, 22);
            _formatMode.Controls.Add(_free); _formatMode.Controls.Add(_fixed);
            // CheckedChanged fires for the button being cleared and for the one being set, so one
            // switch runs LayoutParams twice.
            _pairs.CheckedChanged += delegate { LayoutParams(); };
            _equal.CheckedChanged += delegate { LayoutParams(); };
            _free.CheckedChanged += delegate { LayoutParams(); };
            _fixed.CheckedChanged += delegate { LayoutParams(); };

            _target = new ComboBox(); _target.DropDownStyle = ComboBoxStyle.DropDownList; _target.Width = 220;
            _reference = new ComboBox(); _reference.DropDownStyle = ComboBoxStyle.DropDownList; _reference.Width = 220;
            _fmin = NumBox(false); _fmax = NumBox(false);
            _lTarget = Lab(); _lRef = Lab(); _lFmin = Lab(); _lFmax = Lab();
            _match = new Button(); _match.Size = new Size(168, 23);
            _match.UseVisualStyleBackColor = true;
            _match.Click += delegate { DoMatch(); };
            _matchNote = new Label(); _matchNote.AutoSize = false;
            _matchNote.Width = 310; _matchNote.Height = 72;

            // Every parameter widget is parented to _paramBody exactly once here. After that,
            // ApplyType only toggles visibility and moves widgets. HideParams keeps its own copy
            // of this list, so a new widget has to be added to both.
            Control[] pc = { _lPeriod,_period,_lSteps,_steps,_lCycles,_cycles,
                             _lAmp,_amp,_lRamp,_ramp,_lMax,_max,_convert,
                             _lFile,_file,_browse,_viewFile,
                             _lHeader,_header,_lPrefix,_prefix,_lPerLine,_perLine,_valueMode,
                             _lDt,_dt,_formatMode,_lWidth,_width,
                             _lTarget,_target,_lRef,_reference,_lFmin,_fmin,_lFmax,_fmax,
                             _match,_matchNote };
            for (int i = 0; i < pc.Length; i++) _paramBody.Controls.Add(pc[i]);

            // ---------- Points ----------
            _pointsGroup = new GroupBox(); _pointsGroup.Text = "Define Function"; _pointsGroup.Dock = DockStyle.Fill;

            // Holds the Time and Value entry boxes read by AddPoint and ModifyPoint; ApplyType
            // shows it only for types 1 and 7.
            _editRow = new Panel(); _editRow.Dock = DockStyle.Top; _editRow.Height = 32;
            Label labTime = new Label(); labTime.Name="labTime"; labTime.AutoSize = true; labTime.Location = new Point(8, 8);
            labTime.Text = "Time";
            _timeBox = new TextBox(); _timeBox.SetBounds(70, 4, 90, 24);
            Label labValue = new Label(); labValue.Name="labValue"; labValue.AutoSize = true; labValue.Location = new Point(170, 8);
            labValue.Text = "Value";
            _valueBox = new TextBox(); _valueBox.SetBounds(230, 4, 90, 24);
            _editRow.Controls.Add(labTime); _editRow.Controls.Add(_timeBox);
            _editRow.Controls.Add(labValue); _editRow.Controls.Add(_valueBox);

            _list = new ListView();
            // Virtual mode: the table itself never holds the points, so
            // rebuilding or resizing it cannot crash mid-build.
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.GridLines = true;
            _list.HideSelection = false;
            _list.MultiSelect = false;
            _list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _list.Columns.Add("#", 40);
            _list.Columns.Add("Time", 110);
            _list.Columns.Add("Value", 110);
            // Virtual mode needs the RetrieveVirtualItem handler below. The row count comes only
            // from VirtualListSize, which ShowPoints sets.
            _list.VirtualMode = true;
            _list.RetrieveVirtualItem += OnVirtualItem;
            // Copies the selected point into the entry boxes, so Modify starts from the current
            // values of that row.
            _list.SelectedIndexChanged += delegate { FillBoxesFromSelection(); };

            Panel bar = new Panel(); bar.Dock = DockStyle.Bottom; bar.Height = 32;
            _addPt = new Button(); _addPt.SetBounds(8, 4, 72, 23);
            _addPt.UseVisualStyleBackColor = true;
            _addPt.Click += delegate { AddPoint(); };
            _modPt = new Button(); _modPt.SetBounds(86, 4, 72, 23);
            _modPt.UseVisualStyleBackColor = true;
            _modPt.Click += delegate { ModifyPoint(); };
            _delPt = new Button(); _delPt.SetBounds(164, 4, 72, 23);
            _delPt.UseVisualStyleBackColor = true;
            _delPt.Click += delegate { DeletePoint(); };
            bar.Controls.Add(_addPt); bar.Controls.Add(_modPt); bar.Controls.Add(_delPt);

            // Docked controls added later are laid out first. _editRow and bar therefore claim the
            // top and bottom edges before _list fills whatever space remains.
            _pointsGroup.Controls.Add(_list);
            _pointsGroup.Controls.Add(bar);
            _pointsGroup.Controls.Add(_editRow);

            // ---------- Body: parameters | points ----------
            _body = new TableLayoutPanel();
            _body.Dock = DockStyle.Fill;
            _body.ColumnCount = 2; _body.RowCount = 1;
            // The first column is fixed at 360 pixels for parameters. ApplyType sets it to 0 for
            // type 1, letting the points table take the full width.
            _body.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 360));
            _body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            _body.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            _body.Controls.Add(_params, 0, 0);
            _body.Controls.Add(_pointsGroup, 1, 0);

            // ---------- Graph area ----------
            GroupBox gb = new GroupBox(); gb.Name="graph"; gb.Text = "Function Graph"; gb.Dock = DockStyle.Fill;
            _plot = new TimeHistoryPlot(); _plot.Dock = DockStyle.Fill;
            // Shows the plot's hover text in the readout strip; a null text clears the box.
            _plot.HoverChanged += delegate(object s, string text) { _readout.Text = text ?? ""; };
            Panel strip = new Panel(); strip.Dock = DockStyle.Bottom; strip.Height = 31;
            _readout = new TextBox(); _readout.ReadOnly = true; _readout.Dock = DockStyle.Fill;
            _display = new Button(); _display.Dock = DockStyle.Right; _display.Width = 168;
            _display.UseVisualStyleBackColor = true;
            // Passes false, so a parse or read failure shows no message and the plot keeps its
            // previous contents.
            _display.Click += delegate { RefreshView(false); };
            strip.Controls.Add(_readout); strip.Controls.Add(_display);
            // The plot is added before the strip, so the strip takes the bottom 31 pixels and the
            // plot fills the rest.
            gb.Controls.Add(_plot); gb.Controls.Add(strip);

            // ---------- Bottom row ----------
            Panel buttons = new Panel(); buttons.Dock = DockStyle.Fill;
            _ok = new Button(); _ok.SetBounds(0, 10, 72, 23);
            _ok.UseVisualStyleBackColor = true;
            _ok.Anchor = AnchorStyles.Top;
            _ok.Click += delegate { Accept(); };
            _cancel = new Button(); _cancel.SetBounds(96, 10, 72, 23);
            _cancel.UseVisualStyleBackColor = true;
            _cancel.Anchor = AnchorStyles.Top;
            // A button with a DialogResult closes the form without calling Accept. Together with
            // CancelButton below, Esc does the same.
            _cancel.Text = "Cancel"; _cancel.DialogResult = DialogResult.Cancel;
            buttons.Controls.Add(_ok); buttons.Controls.Add(_cancel);
            // Centres the OK/Cancel pair. The value 168 is the span from OK's left edge to
            // Cancel's right edge (96 + 72). For a width of 500, l = 166, so OK sits at 166 and
            // Cancel at 262. Math.Max pins the pair at 0 when the panel is narrower than 168.
            buttons.Resize += delegate {
                int l = Math.Max(0, (buttons.ClientSize.Width - 168) / 2);
                _ok.Left = l; _ok.Top = 10; _cancel.Left = l + 96; _cancel.Top = 10;
            };

            // ---------- Name row wrapper ----------
            Panel nameRow = new Panel(); nameRow.Dock = DockStyle.Top; nameRow.Height = 36;
            // The label is given a Name so ApplyLanguage can find it again with Controls.Find,
            // because no field keeps it.
            Label labelName = new Label(); labelName.Name="labName"; labelName.AutoSize = true; labelName.Location = new Point(12, 10);
            labelName.Text = "Time History Function Name";
            _name.Location = new Point(280, 6);
            nameRow.Controls.Add(labelName); nameRow.Controls.Add(_name);

            _root = new TableLayoutPanel();
            _root.Dock = DockStyle.Fill;
            _root.ColumnCount = 1; _root.RowCount = 4;
            // The four rows are: the 36-pixel name row, the body that takes all spare height, the
            // 230-pixel graph and the 44-pixel button row.
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            _root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 230));
            _root.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
            _root.Controls.Add(nameRow, 0, 0);
            _root.Controls.Add(_body, 0, 1);
            _root.Controls.Add(gb, 0, 2);
            _root.Controls.Add(buttons, 0, 3);
            Controls.Add(_root);
            CancelButton = _cancel;

            // The initial fill runs on Load rather than in the constructor.
            Load += OnLoad;
        }

        // ------------------------------------------------------------------
        // Small factories
        // ------------------------------------------------------------------
        private static Label Lab() { Label l = new Label(); l.AutoSize = true; return l; }
        /// <summary>
        /// The live flag decides whether typing in the box regenerates the function through
        /// OnAnalyticChanged.
        /// </summary>
        private TextBox NumBox(bool live) {
            TextBox b = new TextBox(); b.Width = 100;
            if (live) b.TextChanged += delegate { OnAnalyticChanged(); };
            return b;
        }

        /// <summary>
        /// The order of steps matters. The language texts come first so labels have text. Values
        /// and radio states are then set under _lock, so the TextChanged and CheckedChanged
        /// handlers do nothing. After unlocking, ApplyType runs, and it reads _equal and _fixed to
        /// decide the file layout. ShowPoints and UpdateGraph follow.
        /// </summary>
        private void OnLoad(object sender, EventArgs e) {
            ApplyLanguage();
            _lock = true;
            _name.Text = _fn.Name ?? "";
            _period.Text = TimeHistory.Format(_fn.Period);
            _steps.Text = _fn.Steps.ToString(CultureInfo.InvariantCulture);
            _cycles.Text = _fn.Cycles.ToString(CultureInfo.InvariantCulture);
            _amp.Text = TimeHistory.Format(_fn.Amplitude);
            _ramp.Text = TimeHistory.Format(_fn.RampTime);
            _max.Text = TimeHistory.Format(_fn.MaxTime);
            _header.Text = _fn.HeaderLines.ToString(CultureInfo.InvariantCulture);
            _prefix.Text = _fn.PrefixChars.ToString(CultureInfo.InvariantCulture);
            // These fallbacks match the ones in ReadFileOptions: a point count below 1 shows 1, a
            // non-positive dt shows 0.02 and a width below 1 shows 10. The box therefore shows the
            // value that would actually be used.
            _perLine.Text = (_fn.PointsPerLine < 1 ? 1 : _fn.PointsPerLine).ToString(CultureInfo.InvariantCulture);
            _dt.Text = TimeHistory.Format(_fn.EqualDt > 0 ? _fn.EqualDt : 0.02);
            _width.Text = (_fn.CharsPerItem < 1 ? 10 : _fn.CharsPerItem).ToString(CultureInfo.InvariantCulture);
            _file.Text = _fn.FilePath ?? "";
            // A frequency of zero or less is shown as 0.01 Hz for the minimum and 100 Hz for the
            // maximum.
            _fmin.Text = TimeHistory.Format(_fn.FreqMin > 0 ? _fn.FreqMin : 0.01);
            _fmax.Text = TimeHistory.Format(_fn.FreqMax > 0 ? _fn.FreqMax : 100);
            // ValuesMode 0 selects pairs and any other value selects equal intervals; FormatMode 0
            // selects free format and any other value selects fixed format.
            if (_fn.ValuesMode == 0) _pairs.Checked = true; else _equal.Checked = true;
            if (_fn.FormatMode == 0) _free.Checked = true; else _fixed.Checked = true;
            // The entry boxes start at 0 so Add works without typing anything.
            _timeBox.Text = "0"; _valueBox.Text = "0";
            FillCombos();
            _lock = false;

            ApplyType();
            ShowPoints();
            UpdateGraph();
        }

        /// <summary>
        /// The name, graph, time and value labels are locals of the constructor, so they are looked
        /// up by Name with a recursive Controls.Find, and the first match is used. The window title
        /// set here is set again by ApplyType.
        /// </summary>
        private void ApplyLanguage() {
            this.Text = ThText.S("Time History Function Definition - ","تعريف السجل الزمني - ","Функция временной истории - ") + TimeHistory.TypeName(_fn.Type);
            Label ln = Controls.Find("labName", true).Length > 0 ? Controls.Find("labName", true)[0] as Label : null;
            if (ln != null) ln.Text = ThText.S("Time History Function Name", "اسم وظيفة السجل الزمني", "Имя функции");
            _params.Text = ThText.S("Parameters", "المعاملات", "Параметры");
            _pointsGroup.Text = ThText.S("Define Function", "تعريف الوظيفة", "Задание функции");
            GroupBox gb = Controls.Find("graph", true).Length > 0 ? Controls.Find("graph", true)[0] as GroupBox : null;
            if (gb != null) gb.Text = ThText.S("Function Graph", "رسم الوظيفة", "График функции");
            Label lt = Controls.Find("labTime", true).Length > 0 ? Controls.Find("labTime", true)[0] as Label : null;
            Label lv = Controls.Find("labValue", true).Length > 0 ? Controls.Find("labValue", true)[0] as Label : null;
            if (lt != null) lt.Text = ThText.S("Time", "الزمن", "Время");
            if (lv != null) lv.Text = ThText.S("Value", "القيمة", "Значение");
            // Only the Time and Value headers are replaced; the "#" index column keeps its text.
            if (_list.Columns.Count >= 3) {
                _list.Columns[1].Text = ThText.S("Time", "الزمن", "Время");
                _list.Columns[2].Text = ThText.S("Value", "القيمة", "Значение");
            }
            _lPeriod.Text = ThText.S("Period", "الدور", "Период");
            _lSteps.Text = ThText.S("Number of Steps per Cycle", "عدد الخطوات في الدورة", "Шагов на цикл");
            _lCycles.Text = ThText.S("Number of Cycles", "عدد الدورات", "Число циклов");
            _lAmp.Text = ThText.S("Amplitude", "المطال", "Амплитуда");
            _lRamp.Text = ThText.S("Ramp Time", "زمن الصعود", "Время нарастания");
            _lMax.Text = ThText.S("Maximum Time", "الزمن الأعظمي", "Максимальное время");
            _convert.Text = ThText.S("Convert to User Defined", "تحويل إلى تعريف المستخدم", "Преобразовать в пользовательскую");
            _addPt.Text = ThText.S("Add", "إضافة", "Добавить");
            _modPt.Text = ThText.S("Modify", "تعديل", "Изменить");
            _delPt.Text = ThText.S("Delete", "حذف", "Удалить");
            _display.Text = ThText.S("Display Graph", "عرض الرسم", "Показать график");
            _ok.Text = ThText.S("OK", "موافق", "ОК");
            _cancel.Text = ThText.S("Cancel", "إلغاء", "Отмена");
            _lFile.Text = ThText.S("File", "الملف", "Файл");
            _browse.Text = ThText.S("Browse...", "استعراض...", "Обзор...");
            _viewFile.Text = ThText.S("View File", "عرض الملف", "Открыть файл");
            _lHeader.Text = ThText.S("Header Lines to Skip", "أسطر الرأس المتجاوزة", "Пропустить строк заголовка");
            _lPrefix.Text = ThText.S("Prefix Characters to Skip", "محارف البادئة المتجاوزة", "Пропустить символов в начале");
            _lPerLine.Text = ThText.S("Number of Points per Line", "عدد النقاط في السطر", "Точек в строке");
            _pairs.Text = ThText.S("Time and function values", "زمن وقيمة", "Время и значение");
            _equal.Text = ThText.S("Values at equal intervals", "قيم بفواصل متساوية", "Значения с равным шагом");
            _lDt.Text = ThText.S("Time interval", "الفاصل الزمني", "Интервал");
            _free.Text = ThText.S("Free format", "تنسيق حر", "Свободный формат");
            _fixed.Text = ThText.S("Fixed format", "تنسيق ثابت", "Фиксированный формат");
            _lWidth.Text = ThText.S("Characters per item", "المحارف لكل بند", "Символов на значение");
            _lTarget.Text = ThText.S("Target spectrum", "طيف الهدف", "Целевой спектр");
            _lRef.Text = ThText.S("Reference history", "السجل المرجعي", "Исходная история");
            _lFmin.Text = ThText.S("Minimum frequency (Hz)", "التردد الأدنى (هرتز)", "Минимальная частота (Гц)");
            _lFmax.Text = ThText.S("Maximum frequency (Hz)", "التردد الأعلى (هرتز)", "Максимальная частота (Гц)");
            _match.Text = ThText.S("Match Time History", "مطابقة السجل", "Согласовать");
            _matchNote.Text = ThText.S("Frequency-domain match: Fourier amplitudes are scaled by the target spectrum divided by the reference spectrum. Phase is kept.", "مطابقة في مجال التردد: تُضرب سعات فورييه بنسبة طيف الهدف إلى طيف السجل المرجعي، ويبقى الطور.", "Согласование в частотной области: амплитуды Фурье умножаются на отношение целевого спектра к спектру исходной записи. Фаза сохраняется.");
            _plot.EmptyText = ThText.S("No points yet.", "لا توجد نقاط بعد.", "Точек пока нет.");
        }

        /// <summary>
        /// Target entries come from Spectrum.Name indices 1 to Spectrum.Number, capped by the array
        /// length, so index 0 is never offered; empty names are skipped. Reference entries are
        /// every named draft except the _exclude slot.
        /// </summary>
        private void FillCombos() {
            _target.Items.Clear();
            if (Spectrum.Name != null) {
                for (int i = 1; i <= Spectrum.Number && i < Spectrum.Name.Length; i++)
                    if (!string.IsNullOrEmpty(Spectrum.Name[i])) _target.Items.Add(Spectrum.Name[i]);
            }
            SelectCombo(_target, _fn.TargetSpectrum);

            _reference.Items.Clear();
            for (int i = 0; i < TimeHistory.DraftCount; i++) {
                if (i == _exclude) continue;
                string nm = TimeHistory.DraftName(i);
                if (nm.Length > 0) _reference.Items.Add(nm);
            }
            SelectCombo(_reference, _fn.ReferenceName);
        }

        /// <summary>
        /// With no stored name, the first item is selected if there is one. A stored name is found
        /// with FindStringExact, which ignores case. A name that is missing is appended and
        /// selected: with items {A, B} and name C, the items become {A, B, C} and the index is 2.
        /// </summary>
        private static void SelectCombo(ComboBox box, string name) {
            if (string.IsNullOrEmpty(name)) { if (box.Items.Count > 0) box.SelectedIndex = 0; return; }
            int idx = box.FindStringExact(name);
            if (idx < 0) { box.Items.Add(name); idx = box.Items.Count - 1; }
            box.SelectedIndex = idx;
        }

        // ------------------------------------------------------------------
        // Type handling
        // ------------------------------------------------------------------

        /// <summary>
        /// Any change to a periodic parameter regenerates the waveform, so the
        /// user sees the function before anything is accepted.
        /// </summary>
        private void OnAnalyticChanged() {
            // The guard stops the fills made in OnLoad from regenerating the function.
            if (_lock) return;
            switch (_fn.Type) {
                // The error text is thrown away because a half-typed number is normal while
                // editing; the plot keeps the last waveform that was generated successfully.
                case 2: case 3: case 4: case 5: case 6:
                    string err;
                    TryApplyParameters(out err);
                    break;
                // Type 7 keeps its points and only updates Cycles, and only when the box holds an
                // integer of at least 1. The graph is redrawn through CopySeries.
                case 7: {
                    int c;
                    if (TimeHistory.TryParseInt(_cycles.Text, out c) && c >= 1) {
                        _fn.Cycles = c;
                        UpdateGraph();
                    }
                    break;
                }
            }
        }

        /// <summary>Rebuild the waveform from the parameter boxes when possible.</summary>
        private bool TryApplyParameters(out string error) {
            error = null;
            switch (_fn.Type) {
                case 2: case 3: {
                    double pr, am; int st, cy;
                    if (!TimeHistory.TryParse(_period.Text, out pr)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParseInt(_steps.Text, out st)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParseInt(_cycles.Text, out cy)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_amp.Text, out am)) { error = NeedNumber(); return false; }
                    _fn.Period = pr; _fn.Steps = st; _fn.Cycles = cy; _fn.Amplitude = am;
                    break;
                }
                case 4: {
                    double ramp, am, mx;
                    if (!TimeHistory.TryParse(_ramp.Text, out ramp)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_amp.Text, out am)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_max.Text, out mx)) { error = NeedNumber(); return false; }
                    _fn.RampTime = ramp; _fn.Amplitude = am; _fn.MaxTime = mx;
                    break;
                }
                case 5: {
                    double pr, ramp, am; int cy;
                    if (!TimeHistory.TryParse(_period.Text, out pr)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_ramp.Text, out ramp)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParseInt(_cycles.Text, out cy)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_amp.Text, out am)) { error = NeedNumber(); return false; }
                    _fn.Period = pr; _fn.RampTime = ramp; _fn.Cycles = cy; _fn.Amplitude = am;
                    break;
                }
                case 6: {
                    double pr, am; int cy;
                    if (!TimeHistory.TryParse(_period.Text, out pr)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParseInt(_cycles.Text, out cy)) { error = NeedNumber(); return false; }
                    if (!TimeHistory.TryParse(_amp.Text, out am)) { error = NeedNumber(); return false; }
                    _fn.Period = pr; _fn.Cycles = cy; _fn.Amplitude = am;
                    break;
                }
                default:
                    return true;
            }
            // A non-null result from Generate is treated as the error text; on null, the table and
            // plot are refreshed from the regenerated points.
            error = TimeHistory.Generate(_fn);
            if (error != null) return false;
            ShowPoints();
            UpdateGraph();
            return true;
        }

        private static string NeedNumber() { return ThText.S("Enter a valid number.", "أدخل عدداً صالحاً.", "Введите корректное число."); }

        /// <summary>
        /// Lays the parameter panel out again from scratch for the current type, starting at y = 8
        /// and adding 30 per Row. For type 2 the rows sit at 8, 38, 68 and 98, so y ends at 128 and
        /// the Convert button lands at 136. The point editing controls appear only for types 1 and
        /// 7.
        /// </summary>
        private void ApplyType() {
            int t = _fn.Type;
            bool periodic = t == 2 || t == 3;
            bool ramp = t == 4;
            bool snap = t == 5;
            bool snap6 = t == 6;
            bool userOrAnalytic = t == 1 || t == 7;
            bool hasParams = t != 1;

            // Type 1 has no parameters, so the first column collapses to zero width and the points
            // table fills the body.
            _body.ColumnStyles[0].Width = hasParams ? 360 : 0;
            _params.Visible = hasParams;
            // Hiding everything first ensures that widgets from an earlier type, for example
            // before ConvertToUser, do not stay visible.
            HideParams();
            int y = 8;
            if (periodic) {
                y = Row(y, _lPeriod, _period);
                y = Row(y, _lSteps, _steps);
                y = Row(y, _lCycles, _cycles);
                y = Row(y, _lAmp, _amp);
            } else if (ramp) {
                y = Row(y, _lRamp, _ramp);
                y = Row(y, _lAmp, _amp);
                y = Row(y, _lMax, _max);
            } else if (snap) {
                y = Row(y, _lPeriod, _period);
                y = Row(y, _lRamp, _ramp);
                y = Row(y, _lCycles, _cycles);
                y = Row(y, _lAmp, _amp);
            } else if (snap6) {
                y = Row(y, _lPeriod, _period);
                y = Row(y, _lCycles, _cycles);
                y = Row(y, _lAmp, _amp);
            } else if (t == 7) {
                y = Row(y, _lCycles, _cycles);
            } else if (t == 0) {
                // File layout: the label takes 18 pixels, the path box 24 + 4, and each button 29.
                // The dt row appears only with equal intervals and the width row only with fixed
                // format, which is why LayoutParams reruns this method when a radio button
                // changes.
                _params.Text = ThText.S("Function File", "ملف الوظيفة", "Файл функции");
                y = Block(y, _lFile, 18);
                y = Wide(y, _file, 24);
                _browse.Visible = true; _browse.Location = new Point(10, y); y += 29;
                _viewFile.Visible = true; _viewFile.Location = new Point(10, y); y += 29;
                y = Row(y, _lHeader, _header);
                y = Row(y, _lPrefix, _prefix);
                y = Row(y, _lPerLine, _perLine);
                y = Block(y, _valueMode, 50);
                if (_equal.Checked) y = Row(y, _lDt, _dt);
                y = Block(y, _formatMode, 50);
                if (_fixed.Checked) y = Row(y, _lWidth, _width);
            } else if (t == 8) {
                _params.Text = ThText.S("Spectral Matching", "المطابقة الطيفية", "Спектральное согласование");
                y = Row(y, _lTarget, _target);
                y = Row(y, _lRef, _reference);
                y = Row(y, _lFmin, _fmin);
                y = Row(y, _lFmax, _fmax);
                // The note is a fixed-size label placed below the Match button; y then moves past
                // its height plus a 6-pixel gap.
                _match.Visible = true; _match.Location = new Point(10, y); y += 29;
                _matchNote.Visible = true; _matchNote.Location = new Point(10, y); y += _matchNote.Height + 6;
            } else {
                _params.Text = ThText.S("Parameters", "المعاملات", "Параметры");
            }
            // Convert is shown for types 0 and 2 to 8, placed 8 pixels below the last row. It is
            // never shown for type 1 or for any type not listed.
            if (periodic || ramp || snap || snap6 || t == 7 || t == 0 || t == 8) {
                _convert.Visible = true; _convert.Location = new Point(10, y + 8);
            }

            _editRow.Visible = userOrAnalytic;
            _addPt.Visible = userOrAnalytic;
            _modPt.Visible = userOrAnalytic;
            _delPt.Visible = userOrAnalytic;

            // The title is rebuilt here because ConvertToUser changes the type after ApplyLanguage
            // has already run.
            this.Text = ThText.S("Time History Function Definition - ","تعريف السجل الزمني - ","Функция временной истории - ") + TimeHistory.TypeName(t);
        }

        /// <summary>
        /// Hides every widget that ApplyType can show; the list must match the array in the
        /// constructor.
        /// </summary>
        private void HideParams() {
            Control[] all = { _lPeriod,_period,_lSteps,_steps,_lCycles,_cycles,
                              _lAmp,_amp,_lRamp,_ramp,_lMax,_max,_convert,
                              _lFile,_file,_browse,_viewFile,
                              _lHeader,_header,_lPrefix,_prefix,_lPerLine,_perLine,_valueMode,
                              _lDt,_dt,_formatMode,_lWidth,_width,
                              _lTarget,_target,_lRef,_reference,_lFmin,_fmin,_lFmax,_fmax,
                              _match,_matchNote };
            for (int i = 0; i < all.Length; i++) all[i].Visible = false;
        }

        /// <summary>Show/hide the data-driven fields of the file form.</summary>
        private void LayoutParams() {
            if (_lock) return;
            // ApplyType rebuilds the whole form; reserve that for the File type
            // where the radio buttons change which lines are visible.
            if (_fn.Type == 0) ApplyType();
        }

        /// <summary>
        /// The label goes at x = 10, moved down 4 pixels to line its text up with the box, and the
        /// box goes at x = 230. Combo boxes are widened to 200 and other boxes are set to 100. The
        /// result is the y for the next row, 30 pixels lower.
        /// </summary>
        private static int Row(int y, Control label, Control box) {
            label.Visible = true; box.Visible = true;
            label.Location = new Point(10, y + 4);
            box.Location = new Point(230, y);
            box.Width = 100;
            if (box is ComboBox) box.Width = 200;
            return y + 30;
        }

        /// <summary>
        /// Places c at the left margin and returns y moved down by the given height h.
        /// </summary>
        private static int Block(int y, Control c, int h) {
            c.Visible = true; c.Location = new Point(10, y); return y + h;
        }

        /// <summary>
        /// Like Block, but also sets the width to 310 and adds a 4-pixel gap below.
        /// </summary>
        private static int Wide(int y, Control c, int h) {
            c.Visible = true; c.Location = new Point(10, y); c.Width = 310; return y + h + 4;
        }

        // ------------------------------------------------------------------
        // Points table
        // ------------------------------------------------------------------
        private void OnVirtualItem(object sender, RetrieveVirtualItemEventArgs e) {
            int i = e.ItemIndex;
            ListViewItem it = new ListViewItem(i.ToString(CultureInfo.InvariantCulture));
            if (i >= 0 && i < _fn.Time.Count && i < _fn.Value.Count) {
                it.SubItems.Add(TimeHistory.Format(_fn.Time[i]));
                it.SubItems.Add(TimeHistory.Format(_fn.Value[i]));
            } else { it.SubItems.Add(""); it.SubItems.Add(""); }
            e.Item = it;
        }

        /// <summary>
        /// The row count is the shorter of the Time and Value lists. The selection is cleared
        /// before the list shrinks, so no selected index points past the new end. Invalidate
        /// repaints rows whose data changed even when the count did not.
        /// </summary>
        private void ShowPoints() {
            int n = _fn.Time.Count;
            if (_fn.Value.Count < n) n = _fn.Value.Count;
            if (n < 0) n = 0;
            if (_list.VirtualListSize > n) _list.SelectedIndices.Clear();
            _list.VirtualListSize = n;
            _list.Invalidate();
        }

        /// <summary>
        /// Does nothing with no selection or an index outside either list; otherwise it shows that
        /// point in the entry boxes.
        /// </summary>
        private void FillBoxesFromSelection() {
            if (_list.SelectedIndices.Count == 0) return;
            int i = _list.SelectedIndices[0];
            if (i < 0 || i >= _fn.Time.Count || i >= _fn.Value.Count) return;
            _timeBox.Text = TimeHistory.Format(_fn.Time[i]);
            _valueBox.Text = TimeHistory.Format(_fn.Value[i]);
        }

        // ------------------------------------------------------------------
        // Plot
        // ------------------------------------------------------------------
        private void UpdateGraph() {
            List<double> xs = new List<double>();
            List<double> ys = new List<double>();
            TimeHistory.CopySeries(_fn, xs, ys);

            TimeHistorySeries s = new TimeHistorySeries();
            s.Name = _fn.Name;
            s.Color = Color.Red;
            s.X = xs.ToArray();
            s.Y = ys.ToArray();
            List<TimeHistorySeries> list = new List<TimeHistorySeries>();
            list.Add(s);

            _plot.LogX = false; _plot.LogY = false;
            _plot.ShowLegend = false;
            _plot.AxisX = ""; _plot.AxisY = "";
            _plot.SetSeries(list, false);
        }

        /// <summary>
        /// report decides whether a failure opens a message box. Type 0 re-reads the file. Types 1,
        /// 7 and 8 fall through TryApplyParameters, which returns true without work, so nothing is
        /// redrawn here for them.
        /// </summary>
        private void RefreshView(bool report) {
            if (_fn.Type == 0) {
                string err = ReadFileOptions();
                if (err != null) { if (report) Msg(err); }
                else { ShowPoints(); UpdateGraph(); }
                return;
            }
            string e;
            // A null error with a false result shows nothing even when report is set.
            if (!TryApplyParameters(out e)) { if (report && e != null) Msg(e); }
        }

        // ------------------------------------------------------------------
        // Point editing
        // ------------------------------------------------------------------
        private void AddPoint() {
            if (_fn.Type != 1 && _fn.Type != 7) return;
            double t, v;
            if (!TimeHistory.TryParse(_timeBox.Text, out t) || !TimeHistory.TryParse(_valueBox.Text, out v)) { Msg(NeedNumber()); return; }
            if (TimeHistory.FindTime(_fn, t, -1) >= 0) { Msg(ThText.S("That time already exists.", "هذا الزمن موجود مسبقاً.", "Это время уже есть.")); return; }
            if (_fn.Time.Count >= 5000) { Msg(ThText.S("Too many points.", "عدد النقاط أكبر من الحد المسموح.", "Слишком много точек.")); return; }
            _fn.Time.Add(t); _fn.Value.Add(v);
            // SortPoints may move the new point, so SelectTime finds it again by time instead of
            // assuming it is the last row.
            TimeHistory.SortPoints(_fn);
            ShowPoints(); SelectTime(t); UpdateGraph();
        }

        /// <summary>
        /// Replaces the selected row with the box values, rejecting a time held by any other row.
        /// After sorting, the point is reselected by its new time.
        /// </summary>
        private void ModifyPoint() {
            if (_fn.Type != 1 && _fn.Type != 7) return;
            if (_list.SelectedIndices.Count == 0) return;
            int i = _list.SelectedIndices[0];
            double t, v;
            if (!TimeHistory.TryParse(_timeBox.Text, out t) || !TimeHistory.TryParse(_valueBox.Text, out v)) { Msg(NeedNumber()); return; }
            if (TimeHistory.FindTime(_fn, t, i) >= 0) { Msg(ThText.S("That time already exists.", "هذا الزمن موجود مسبقاً.", "Это время уже есть.")); return; }
            _fn.Time[i] = t; _fn.Value[i] = v;
            TimeHistory.SortPoints(_fn);
            ShowPoints(); SelectTime(t); UpdateGraph();
        }

        /// <summary>
        /// After removing a row, the selection stays at the same index, or moves to the new last
        /// row when the last row was removed. With 3 points, deleting index 2 selects index 1.
        /// ShowPoints runs first so the list has already shrunk before the index is added.
        /// </summary>
        private void DeletePoint() {
            if (_fn.Type != 1 && _fn.Type != 7) return;
            if (_list.SelectedIndices.Count == 0) return;
            int i = _list.SelectedIndices[0];
            if (i < 0 || i >= _fn.Time.Count) return;
            _fn.Time.RemoveAt(i);
            if (i < _fn.Value.Count) _fn.Value.RemoveAt(i);
            ShowPoints();
            if (_fn.Time.Count > 0) {
                int k = i; if (k >= _fn.Time.Count) k = _fn.Time.Count - 1;
                _list.SelectedIndices.Clear(); _list.SelectedIndices.Add(k);
            }
            UpdateGraph();
        }

        /// <summary>
        /// Picks the row whose time is nearest to the argument; with strict &lt;, the first of
        /// equally near rows wins. For times {0, 0.5, 1.0} and 0.5, row 1 is chosen. An empty list
        /// leaves the selection unchanged.
        /// </summary>
        private void SelectTime(double time) {
            int best = 0; double bestD = double.MaxValue;
            for (int i = 0; i < _fn.Time.Count; i++) {
                double d = Math.Abs(_fn.Time[i] - time);
                if (d < bestD) { bestD = d; best = i; }
            }
            if (_fn.Time.Count == 0) return;
            _list.SelectedIndices.Clear();
            _list.SelectedIndices.Add(best);
            _list.EnsureVisible(best);
        }

        // ------------------------------------------------------------------
        // File import
        // ------------------------------------------------------------------
        private void Browse() {
            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.Filter = ThText.S("Text files (*.txt;*.csv;*.th)|*.txt;*.csv;*.th|All files (*.*)|*.*", "ملفات نصية (*.txt;*.csv;*.th)|*.txt;*.csv;*.th|كل الملفات (*.*)|*.*", "Текстовые файлы (*.txt;*.csv;*.th)|*.txt;*.csv;*.th|Все файлы (*.*)|*.*");
                dlg.Title = ThText.S("Pick Function Data File", "اختيار ملف الوظيفة", "Выбор файла функции");
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                _file.Text = dlg.FileName;
                _fn.FilePath = dlg.FileName;
                RefreshView(true);
            }
        }

        /// <summary>
        /// Opens the file in Notepad, with the path quoted so spaces survive as one argument. A
        /// missing file or a failed Process.Start is reported in a message box.
        /// </summary>
        private void ViewFile() {
            string path = _file.Text.Trim();
            if (path.Length == 0 || !File.Exists(path)) { Msg(ThText.S("File not found.", "الملف غير موجود.", "Файл не найден.")); return; }
            try { Process.Start("notepad.exe", "\"" + path + "\""); }
            catch (Exception e) { Msg(e.Message); }
        }

        /// <summary>
        /// Copies every file box into _fn before reading. Header and prefix counts that fail to
        /// parse become 0, and negative ones are clamped to 0. Points per line below 1 becomes 1. A
        /// dt that is not positive, NaN included through !(dt &gt; 0), becomes 0.02. A width below
        /// 1 becomes 10. The boxes themselves are not rewritten with these fallbacks.
        /// </summary>
        private string ReadFileOptions() {
            _fn.FilePath = _file.Text.Trim();
            int hd, pre, per, w;
            if (!TimeHistory.TryParseInt(_header.Text, out hd)) hd = 0;
            if (!TimeHistory.TryParseInt(_prefix.Text, out pre)) pre = 0;
            if (!TimeHistory.TryParseInt(_perLine.Text, out per) || per < 1) per = 1;
            double dt;
            if (!TimeHistory.TryParse(_dt.Text, out dt) || !(dt > 0)) dt = 0.02;
            if (!TimeHistory.TryParseInt(_width.Text, out w) || w < 1) w = 10;
            _fn.HeaderLines = hd < 0 ? 0 : hd;
            _fn.PrefixChars = pre < 0 ? 0 : pre;
            _fn.PointsPerLine = per; _fn.EqualDt = dt; _fn.CharsPerItem = w;
            _fn.ValuesMode = _equal.Checked ? 1 : 0;
            _fn.FormatMode = _fixed.Checked ? 1 : 0;
            // Like Generate, a non-null return is taken as the error text.
            return TimeHistory.ReadFile(_fn);
        }

        // ------------------------------------------------------------------
        // Spectral matching
        // ------------------------------------------------------------------
        private void DoMatch() {
            if (_target.SelectedItem == null || _reference.SelectedItem == null) {
                Msg(ThText.S("Choose a target spectrum and a reference history.", "اختر طيف الهدف والسجل المرجعي.", "Выберите целевой спектр и исходную историю.")); return;
            }
            double fmin, fmax;
            if (!TimeHistory.TryParse(_fmin.Text, out fmin) || !TimeHistory.TryParse(_fmax.Text, out fmax) ||
                !(fmin > 0) || !(fmax > fmin)) { Msg(ThText.S("Enter a valid frequency range.", "أدخل مجال تردد صالحاً.", "Введите корректный диапазон частот.")); return; }
            _fn.TargetSpectrum = Convert.ToString(_target.SelectedItem);
            _fn.ReferenceName = Convert.ToString(_reference.SelectedItem);
            _fn.FreqMin = fmin; _fn.FreqMax = fmax;

            ThFunction reference = null;
            // The reference is the first draft other than this one whose name matches, ignoring
            // case.
            for (int i = 0; i < TimeHistory.DraftCount; i++) {
                if (i == _exclude) continue;
                if (string.Equals(TimeHistory.DraftName(i), _fn.ReferenceName, StringComparison.OrdinalIgnoreCase)) {
                    reference = TimeHistory.GetDraft(i);
                    break;
                }
            }
            if (reference == null) { Msg(ThText.S("The reference history was not found.", "السجل المرجعي غير موجود.", "Исходная история не найдена.")); return; }

            // The finally block restores the cursor even if MatchFrequency throws. A non-null
            // result is shown as an error, and otherwise the matched points are displayed.
            UseWaitCursor = true;
            Cursor = Cursors.WaitCursor;
            string error;
            try { error = TimeHistory.MatchFrequency(_fn, reference); }
            finally { Cursor = Cursors.Default; UseWaitCursor = false; }

            if (error != null) Msg(error);
            else { ShowPoints(); UpdateGraph(); }
        }

        // ------------------------------------------------------------------
        // Analytic -> user defined
        // ------------------------------------------------------------------
        private void ConvertToUser() {
            switch (_fn.Type) {
                case 2: case 3: case 4: case 5: case 6: {
                    // Apply the boxes first so the points reflect what is on screen.
                    string e;
                    if (!TryApplyParameters(out e)) { if (e != null) Msg(e); return; }
                    break;
                }
                case 0: {
                    string e = ReadFileOptions();
                    if (e != null) { Msg(e); return; }
                    break;
                }
                // Type 7 replaces Time and Value with the series CopySeries produces for the
                // current cycle count, so the user-defined table holds what the plot showed.
                case 7: {
                    int cy;
                    if (!TimeHistory.TryParseInt(_cycles.Text, out cy) || cy < 1) { Msg(ThText.S("Number of cycles must be at least 1.", "عدد الدورات يجب أن يكون 1 على الأقل.", "Число циклов не меньше 1.")); return; }
                    _fn.Cycles = cy;
                    List<double> xs = new List<double>(), ys = new List<double>();
                    TimeHistory.CopySeries(_fn, xs, ys);
                    _fn.Time = xs; _fn.Value = ys;
                    break;
                }
                case 8:
                    // Type 8 must already hold at least two points from a match. Type 1 and any
                    // unlisted type go straight to the type change.
                    if (_fn.Time.Count < 2) { Msg(ThText.S("Match the history before converting it.", "طابق السجل قبل تحويله.", "Сначала согласуйте историю.")); return; }
                    break;
            }
            // ApplyType must run after the type change to collapse the parameter column and show
            // the point editor.
            _fn.Type = 1;
            ApplyType(); ShowPoints(); UpdateGraph();
        }

        // ------------------------------------------------------------------
        // Accept
        // ------------------------------------------------------------------
        private void Accept() {
            string name = _name.Text.Trim();
            if (name.Length == 0) { Msg(ThText.S("Enter a name.", "أدخل اسماً.", "Введите имя.")); return; }
            if (NameTaken(name)) { Msg(ThText.S("That name is already used.", "هذا الاسم مستخدم.", "Это имя уже используется.")); return; }

            _fn.Name = name;

            switch (_fn.Type) {
                // Types 1 and 7 need at least two points, and type 7 also needs at least one
                // cycle.
                case 1: case 7:
                    if (_fn.Type == 7) {
                        int cy;
                        if (!TimeHistory.TryParseInt(_cycles.Text, out cy) || cy < 1) { Msg(ThText.S("Number of cycles must be at least 1.", "عدد الدورات يجب أن يكون 1 على الأقل.", "Число циклов не меньше 1.")); return; }
                        _fn.Cycles = cy;
                    }
                    if (_fn.Time.Count < 2) { Msg(ThText.S("At least two points are required.", "يلزم نقطتان على الأقل.", "Нужны хотя бы две точки.")); return; }
                    break;
                case 0: {
                    string e = ReadFileOptions();
                    if (e != null) { Msg(e); return; }
                    break;
                }
                // Frequencies that fail to parse keep their earlier values without any message.
                // Closing requires at least two matched points.
                case 8:
                    if (_target.SelectedItem != null) _fn.TargetSpectrum = Convert.ToString(_target.SelectedItem);
                    if (_reference.SelectedItem != null) _fn.ReferenceName = Convert.ToString(_reference.SelectedItem);
                    double fn1, fn2;
                    if (TimeHistory.TryParse(_fmin.Text, out fn1)) _fn.FreqMin = fn1;
                    if (TimeHistory.TryParse(_fmax.Text, out fn2)) _fn.FreqMax = fn2;
                    if (_fn.Time.Count < 2) { Msg(ThText.S("Match the history before closing.", "طابق السجل قبل الإغلاق.", "Согласуйте историю перед закрытием.")); return; }
                    break;
                // Types 2 to 6 and any other type regenerate from the boxes. A false result with
                // no text still shows NeedNumber.
                default: {
                    string e;
                    if (!TryApplyParameters(out e)) { Msg(e ?? NeedNumber()); return; }
                    break;
                }
            }

            // Setting DialogResult and then calling Close ends a modal ShowDialog with OK, which
            // tells the caller to read Function.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Case-insensitive search of every draft except _exclude; returns true on the first equal
        /// name.
        /// </summary>
        private bool NameTaken(string name) {
            for (int i = 0; i < TimeHistory.DraftCount; i++) {
                if (i == _exclude) continue;
                if (string.Equals(TimeHistory.DraftName(i), name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the form's current title as the caption, so each message shows the function type
        /// being edited.
        /// </summary>
        private void Msg(string text) {
            MessageBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
