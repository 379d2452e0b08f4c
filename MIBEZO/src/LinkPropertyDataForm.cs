/*
 * Modal editor for a StructuralLinkProperty passed in as a draft. The constructor builds general,
 * mass, spring-factor and six-row directional sections, sets captions for the current language and
 * copies the draft into the controls. Each direction row has Active and Fixed boxes plus stiffness
 * and damping inputs. The change handlers and SyncRow keep these consistent, and the _syncing flag
 * stops changes made by code from re-entering the handlers. OkClick checks every field and writes
 * into the draft only after all checks pass, so a failed OK or Cancel leaves the draft as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>Link Property Data dialog.</summary>
    public class LinkPropertyDataForm : Form
    {
        /// <summary>
        /// The object edited in place; nothing is written to it until OkClick has passed all
        /// checks.
        /// </summary>
        private readonly StructuralLinkProperty _draft;
        /// <summary>
        /// Names of the other properties; the entered name must not match any of them exactly. A
        /// null list is treated as empty.
        /// </summary>
        private readonly IList<string> _otherNames;
        /// <summary>
        /// True while code itself changes check boxes. OnActiveChanged and OnFixedChanged then
        /// ignore those events instead of cascading or running SyncRow in the middle of an update.
        /// </summary>
        private bool _syncing;
        private readonly TextBox _name = new TextBox(), _notes = new TextBox();
        private readonly ComboBox _type = new ComboBox();
        private readonly TextBox _mass = new TextBox(), _weight = new TextBox();
        private readonly TextBox _i1 = new TextBox(), _i2 = new TextBox(), _i3 = new TextBox();
        private readonly TextBox _factor = new TextBox();
        private readonly TextBox _lineLength = new TextBox(), _areaFactor = new TextBox();
        private readonly Button _fixAll = new Button(), _clearAll = new Button();
        /// <summary>
        /// Per-direction controls, indexed 0–5 in StructuralLinkProperty.DofNames order. Indices
        /// 0–2 are translational and 3–5 rotational, as the units set in ApplyLanguage show.
        /// </summary>
        private readonly CheckBox[] _active = new CheckBox[6];
        private readonly CheckBox[] _fixed = new CheckBox[6];
        private readonly TextBox[] _stiffness = new TextBox[6];
        private readonly TextBox[] _damping = new TextBox[6];
        private readonly Label[] _stiffnessUnit = new Label[6];
        private readonly Label[] _dampingUnit = new Label[6];
        private readonly Button _ok = new Button(), _cancel = new Button();
        private readonly Label _nameLabel = new Label(), _typeLabel = new Label(), _notesLabel = new Label();
        private readonly Label _massLabel = new Label(), _weightLabel = new Label();
        private readonly Label _i1Label = new Label(), _i2Label = new Label(), _i3Label = new Label();
        private readonly Label _dirHeader = new Label(), _activeHeader = new Label(), _fixedHeader = new Label();
        private readonly Label _kHeader = new Label(), _cHeader = new Label();
        private readonly Label _factorLabel = new Label(), _lineLabel = new Label(), _areaLabel = new Label();
        private readonly Label _analysisNote = new Label();
        private readonly GroupBox _general = new GroupBox(), _massGroup = new GroupBox(), _scaleGroup = new GroupBox(), _dirGroup = new GroupBox();

        public LinkPropertyDataForm(StructuralLinkProperty draft, IList<string> otherNames)
        {
            // A null draft throws here; everywhere else the form reads and writes it without null
            // checks.
            _draft = draft ?? throw new ArgumentNullException(nameof(draft));
            _otherNames = otherNames ?? new List<string>();
            Text = "Link Property Data";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(760, 712);
            Font = new Font("Segoe UI", 9F);

            _general.SetBounds(12, 8, 736, 96);
            _nameLabel.SetBounds(16, 24, 120, 20); _name.SetBounds(140, 21, 200, 23);
            _typeLabel.SetBounds(360, 24, 80, 20); _type.SetBounds(448, 21, 160, 23);
            // Linear is the only type offered, and OkClick always stores type 0.
            _type.DropDownStyle = ComboBoxStyle.DropDownList; _type.Items.Add("Linear"); _type.SelectedIndex = 0;
            _notesLabel.SetBounds(16, 56, 120, 20); _notes.SetBounds(140, 53, 468, 23);

            _massGroup.SetBounds(12, 112, 736, 96);
            _massLabel.SetBounds(16, 28, 120, 20); _mass.SetBounds(140, 25, 100, 23);
            _weightLabel.SetBounds(360, 28, 120, 20); _weight.SetBounds(488, 25, 100, 23);
            _i1Label.SetBounds(16, 60, 120, 20); _i1.SetBounds(140, 57, 80, 23);
            _i2Label.SetBounds(240, 60, 70, 20); _i2.SetBounds(312, 57, 80, 23);
            _i3Label.SetBounds(412, 60, 70, 20); _i3.SetBounds(488, 57, 80, 23);

            _scaleGroup.SetBounds(12, 216, 736, 72);
            _lineLabel.SetBounds(16, 24, 480, 20); _lineLength.SetBounds(520, 21, 80, 23);
            _areaLabel.SetBounds(16, 48, 480, 20); _areaFactor.SetBounds(520, 45, 80, 23);

            _dirGroup.SetBounds(12, 296, 736, 268);
            _dirHeader.SetBounds(16, 22, 70, 18); _activeHeader.SetBounds(92, 22, 70, 18);
            _fixedHeader.SetBounds(168, 22, 70, 18); _kHeader.SetBounds(250, 22, 140, 18);
            _cHeader.SetBounds(500, 22, 140, 18);
            for (int i = 0; i < 6; i++)
            {
                int y = 40 + i * 28;
                // A for-loop variable is shared by all iterations, so each lambda captures its own
                // copy; capturing i directly would make every handler see 6.
                int captured = i;
                Label lbl = new Label { Text = StructuralLinkProperty.DofNames[i] };
                lbl.SetBounds(16, y + 3, 40, 20);
                _active[i] = new CheckBox(); _active[i].SetBounds(100, y, 20, 22);
                _active[i].CheckedChanged += (s, e) => OnActiveChanged(captured);
                _fixed[i] = new CheckBox(); _fixed[i].SetBounds(176, y, 20, 22);
                _fixed[i].CheckedChanged += (s, e) => OnFixedChanged(captured);
                _stiffness[i] = new TextBox(); _stiffness[i].SetBounds(250, y, 120, 23);
                _stiffnessUnit[i] = new Label(); _stiffnessUnit[i].SetBounds(374, y + 3, 110, 20);
                _damping[i] = new TextBox(); _damping[i].SetBounds(500, y, 110, 23);
                _dampingUnit[i] = new Label(); _dampingUnit[i].SetBounds(614, y + 3, 110, 20);
                _dirGroup.Controls.Add(lbl); _dirGroup.Controls.Add(_active[i]); _dirGroup.Controls.Add(_fixed[i]);
                _dirGroup.Controls.Add(_stiffness[i]); _dirGroup.Controls.Add(_stiffnessUnit[i]);
                _dirGroup.Controls.Add(_damping[i]); _dirGroup.Controls.Add(_dampingUnit[i]);
            }
            // Both buttons sit inside the direction group, below the sixth row.
            _fixAll.SetBounds(250, 220, 110, 26); _clearAll.SetBounds(370, 220, 110, 26);
            _fixAll.Click += (s, e) => SetAllDirections(true);
            _clearAll.Click += (s, e) => SetAllDirections(false);

            _factorLabel.SetBounds(12, 576, 520, 20); _factor.SetBounds(540, 573, 80, 23);
            _analysisNote.SetBounds(12, 604, 736, 48); _analysisNote.AutoSize = false;
            _ok.SetBounds(548, 664, 96, 28); _cancel.SetBounds(652, 664, 96, 28);
            _cancel.DialogResult = DialogResult.Cancel; CancelButton = _cancel; AcceptButton = _ok;
            _ok.Click += OkClick;

            _general.Controls.AddRange(new Control[] { _nameLabel, _name, _typeLabel, _type, _notesLabel, _notes });
            _massGroup.Controls.AddRange(new Control[] { _massLabel, _mass, _weightLabel, _weight, _i1Label, _i1, _i2Label, _i2, _i3Label, _i3 });
            _scaleGroup.Controls.AddRange(new Control[] { _lineLabel, _lineLength, _areaLabel, _areaFactor });
            _dirGroup.Controls.AddRange(new Control[] { _dirHeader, _activeHeader, _fixedHeader, _kHeader, _cHeader, _fixAll, _clearAll });
            Controls.AddRange(new Control[] { _general, _massGroup, _scaleGroup, _dirGroup, _factorLabel, _factor, _analysisNote, _ok, _cancel });
            // LoadDraft runs after the captions are set. It sets _syncing around its check box
            // changes and then calls SyncRow for each row.
            ApplyLanguage(); LoadDraft();
            // While an analysis is flagged, every input is made read-only or disabled and OK is
            // disabled, so the dialog only shows the draft.
            if (Myglobals.IfAnalysis == 1)
            {
                _ok.Enabled = false; _name.ReadOnly = _notes.ReadOnly = true;
                _type.Enabled = false; _mass.ReadOnly = _weight.ReadOnly = _i1.ReadOnly = _i2.ReadOnly = _i3.ReadOnly = true;
                _lineLength.ReadOnly = _areaFactor.ReadOnly = _factor.ReadOnly = true;
                _fixAll.Enabled = _clearAll.Enabled = false;
                for (int i = 0; i < 6; i++) { _active[i].Enabled = _fixed[i].Enabled = false; _stiffness[i].ReadOnly = _damping[i].ReadOnly = true; }
            }
        }

        /// <summary>
        /// Language 1 selects Arabic, 2 Russian and anything else English; the I1–I3 labels are the
        /// same in all three.
        /// </summary>
        private void ApplyLanguage()
        {
            bool ar = Myglobals.TheLanguage == 1, ru = Myglobals.TheLanguage == 2;
            Text = ar ? "بيانات خاصية اللينك" : ru ? "Данные свойства Link" : "Link Property Data";
            _general.Text = ar ? "عام" : ru ? "Общие" : "General";
            _nameLabel.Text = ar ? "اسم الخاصية" : ru ? "Имя" : "Property Name";
            _typeLabel.Text = ar ? "النوع" : ru ? "Тип" : "Link Type";
            _notesLabel.Text = ar ? "ملاحظات" : ru ? "Примечания" : "Notes";
            _massGroup.Text = ar ? "الكتلة والوزن" : ru ? "Масса и вес" : "Mass and Weight";
            _massLabel.Text = ar ? "الكتلة (kg)" : ru ? "Масса (kg)" : "Mass (kg)";
            _weightLabel.Text = ar ? "الوزن (N)" : ru ? "Вес (N)" : "Weight (N)";
            _i1Label.Text = "I1 (kg·m²)"; _i2Label.Text = "I2"; _i3Label.Text = "I3";
            _scaleGroup.Text = ar ? "معاملات النوابض الخطية والمساحية" : ru ? "Масштабы линейных и площадных пружин" : "Factors for Line and Area Springs";
            _lineLabel.Text = ar ? "الطول المعرَّف عند الاستخدام كنابض خطي (m)" : ru ? "Длина для линейной пружины (m)" : "Defined length when used as a line spring (m)";
            _areaLabel.Text = ar ? "المساحة المعرَّفة عند الاستخدام كنابض مساحي (m²)" : ru ? "Площадь для площадной пружины (m²)" : "Defined area when used as an area spring (m²)";
            _dirGroup.Text = ar ? "خصائص الاتجاهات" : ru ? "Свойства направлений" : "Directional Properties";
            _fixAll.Text = ar ? "تثبيت الكل" : ru ? "Закрепить всё" : "Fix All";
            _clearAll.Text = ar ? "مسح الكل" : ru ? "Очистить всё" : "Clear All";
            _dirHeader.Text = ar ? "الاتجاه" : ru ? "Направление" : "Direction";
            _activeHeader.Text = ar ? "فعّال" : ru ? "Активно" : "Active";
            _fixedHeader.Text = ar ? "مثبت" : ru ? "Жёстко" : "Fixed";
            _kHeader.Text = ar ? "الصلابة" : ru ? "Жёсткость" : "Stiffness";
            _cHeader.Text = ar ? "التخميد" : ru ? "Демпфирование" : "Damping";
            _factorLabel.Text = ar ? "معامل تعديل تخميد اللزوجة المتناسب مع الصلابة" : ru ? "Коэффициент изменения вязкого демпфирования" : "Stiffness-proportional viscous damping modification factor";
            _analysisNote.ForeColor = Color.DimGray;
            _analysisNote.Text = ar ? "ملاحظة: التحليل يستخدم حالياً Active / Fixed / Stiffness والكتلة والوزن فقط. عطالات I1–I3 ومعاملات النابض الخطي/المساحي والتخميد ومعامل تعديله تُحفظ في الملف ولا تدخل في التحليل بعد." : ru ? "Примечание: в расчёте сейчас используются только Active / Fixed / Stiffness, масса и вес. I1–I3, масштабы пружин, демпфирование и его коэффициент сохраняются, но в расчёт не входят." : "Note: Analysis currently uses Active / Fixed / Stiffness and Mass / Weight only. I1–I3, line/area spring factors, Damping, and the damping modification factor are stored but not used in analysis yet.";
            _ok.Text = ar ? "إدخال" : ru ? "ОК" : "OK";
            _cancel.Text = ar ? "إلغاء" : ru ? "Отмена" : "Cancel";
            // Unit labels depend only on the row: rows 0–2 use N/m and N·s/m, and rows 3–5 use
            // N·m/rad and N·m·s/rad.
            for (int i = 0; i < 6; i++)
            {
                bool rotational = i >= 3;
                _stiffnessUnit[i].Text = rotational ? "N·m/rad" : "N/m";
                _dampingUnit[i].Text = rotational ? "N·m·s/rad" : "N·s/m";
            }
        }

        /// <summary>
        /// Copies the draft into the controls. Null name or notes become empty text. A null array,
        /// or one shorter than six, leaves the missing rows unchecked with 0 shown.
        /// </summary>
        private void LoadDraft()
        {
            _name.Text = _draft.Name ?? string.Empty; _notes.Text = _draft.Notes ?? string.Empty;
            _mass.Text = Format(_draft.Mass); _weight.Text = Format(_draft.Weight);
            _i1.Text = Format(_draft.RotationalInertia1); _i2.Text = Format(_draft.RotationalInertia2); _i3.Text = Format(_draft.RotationalInertia3);
            _factor.Text = Format(_draft.DampingModificationFactor);
            _lineLength.Text = Format(_draft.LineSpringLength); _areaFactor.Text = Format(_draft.AreaSpringArea);
            // Assigning Checked fires the change events, but with _syncing set the handlers skip.
            // The loaded Active/Fixed pairs therefore show as stored, even Fixed without Active.
            // SyncRow then sets enabling for each row once all values are in place.
            _syncing = true;
            for (int i = 0; i < 6; i++)
            {
                _active[i].Checked = _draft.Active != null && i < _draft.Active.Length && _draft.Active[i];
                _fixed[i].Checked = _draft.Fixed != null && i < _draft.Fixed.Length && _draft.Fixed[i];
                _stiffness[i].Text = Format(_draft.Stiffness != null && i < _draft.Stiffness.Length ? _draft.Stiffness[i] : 0.0);
                _damping[i].Text = Format(_draft.Damping != null && i < _draft.Damping.Length ? _draft.Damping[i] : 0.0);
            }
            _syncing = false; for (int i = 0; i < 6; i++) SyncRow(i);
        }

        /// <summary>
        /// "G" format in the current culture, which matches the first attempt in TryParse, so a
        /// loaded value parses back.
        /// </summary>
        private static string Format(double value) { return value.ToString("G", CultureInfo.CurrentCulture); }
        /// <summary>
        /// Unchecking Active also clears Fixed, keeping the rule that Fixed implies Active.
        /// _syncing turns the nested Fixed event into a no-op, and SyncRow runs once afterward.
        /// </summary>
        private void OnActiveChanged(int index) { if (!_syncing) { if (!_active[index].Checked) { _syncing = true; _fixed[index].Checked = false; _syncing = false; } SyncRow(index); } }
        /// <summary>
        /// Checking Fixed on an inactive row turns Active on too; unchecking Fixed leaves Active as
        /// it is.
        /// </summary>
        private void OnFixedChanged(int index)
        {
            if (!_syncing)
            {
                if (_fixed[index].Checked && !_active[index].Checked) { _syncing = true; _active[index].Checked = true; _syncing = false; }
                SyncRow(index);
            }
        }
        /// <summary>
        /// Sets which controls of one row can be edited: stiffness and damping only when the row is
        /// active and not fixed. The Fixed box stays enabled when the row is inactive but Fixed is
        /// checked, e.g. a loaded Active=false, Fixed=true row, so that state can still be cleared.
        /// </summary>
        private void SyncRow(int index)
        {
            bool active = _active[index].Checked, locked = active && _fixed[index].Checked;
            _fixed[index].Enabled = active || _fixed[index].Checked;
            _stiffness[index].Enabled = active && !locked; _damping[index].Enabled = active && !locked;
        }

        /// <summary>
        /// Stops at the first failed check with a warning and returns with the dialog open and the
        /// draft unchanged.
        /// </summary>
        private void OkClick(object sender, EventArgs e)
        {
            // The name is trimmed before the empty and duplicate checks, so "  L1 " is stored as
            // "L1" and clashes with an existing "L1". The comparison is case-sensitive, so "l1"
            // does not clash.
            string name = (_name.Text ?? string.Empty).Trim();
            if (name.Length == 0) { Warn(Myglobals.TheLanguage == 1 ? "يجب إدخال اسم اللينك." : Myglobals.TheLanguage == 2 ? "Необходимо ввести имя Link." : "A link name must be entered."); return; }
            foreach (string other in _otherNames) if (string.Equals(other, name, StringComparison.Ordinal)) { Warn((Myglobals.TheLanguage == 1 ? "اسم اللينك مكرر " : Myglobals.TheLanguage == 2 ? "Повторяющееся имя Link " : "Duplicate link name ") + name); return; }
            // Mass, weight, I1–I3 and the damping factor may be zero but not negative; line length
            // and area must be above zero. The field names passed into warnings are English in
            // every language.
            if (!TryNonNegative(_mass, "Mass", out double mass) || !TryNonNegative(_weight, "Weight", out double weight) || !TryNonNegative(_i1, "I1", out double i1) || !TryNonNegative(_i2, "I2", out double i2) || !TryNonNegative(_i3, "I3", out double i3) || !TryNonNegative(_factor, "Damping factor", out double factor) || !TryPositive(_lineLength, "Line length", out double lineLength) || !TryPositive(_areaFactor, "Area", out double area)) return;
            double[] k = new double[6], c = new double[6];
            // Only active, non-fixed rows are parsed: stiffness must be finite and may be
            // negative, and damping must be at least 0. Text in inactive or fixed rows is ignored,
            // even when it is not a number.
            for (int i = 0; i < 6; i++) { bool a = _active[i].Checked, l = a && _fixed[i].Checked; if (a && !l) { if (!TryFinite(_stiffness[i], StructuralLinkProperty.DofNames[i], out k[i]) || !TryNonNegative(_damping[i], StructuralLinkProperty.DofNames[i] + " damping", out c[i])) return; } }
            // Line breaks in notes become spaces, so "a\r\nb" becomes "a  b" with two spaces.
            _draft.Name = name; _draft.Type = 0 /* Linear */; _draft.Notes = (_notes.Text ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
            _draft.Mass = mass; _draft.Weight = weight; _draft.RotationalInertia1 = i1; _draft.RotationalInertia2 = i2; _draft.RotationalInertia3 = i3;
            _draft.DampingModificationFactor = factor; _draft.LineSpringLength = lineLength; _draft.AreaSpringArea = area;
            // Writes six entries of each draft array in place. Fixed is stored only together with
            // Active. Stiffness and damping are stored as 0 for inactive or fixed rows, whatever
            // their boxes showed.
            for (int i = 0; i < 6; i++) { _draft.Active[i] = _active[i].Checked; _draft.Fixed[i] = _active[i].Checked && _fixed[i].Checked; _draft.Stiffness[i] = _draft.Active[i] && !_draft.Fixed[i] ? k[i] : 0.0; _draft.Damping[i] = _draft.Active[i] && !_draft.Fixed[i] ? c[i] : 0.0; }
            DialogResult = DialogResult.OK; Close();
        }
        /// <summary>
        /// Base of the other number checks: parses with TryParse and rejects NaN and infinities,
        /// which parse successfully from text such as "NaN". On failure it shows a warning and sets
        /// value to 0.
        /// </summary>
        private bool TryFinite(TextBox box, string field, out double value) { if (!TryParse(box.Text, out value) || double.IsNaN(value) || double.IsInfinity(value)) { Warn(BadNumber(field)); value = 0.0; return false; } return true; }
        /// <summary>
        /// Fix All sets Active and Fixed on every row; Clear All clears both. The handlers are
        /// suppressed during the loop, and SyncRow applies enabling afterward.
        /// </summary>
        private void SetAllDirections(bool fix)
        {
            _syncing = true;
            for (int i = 0; i < 6; i++) { _active[i].Checked = fix; _fixed[i].Checked = fix; }
            _syncing = false;
            for (int i = 0; i < 6; i++) SyncRow(i);
        }
        /// <summary>
        /// Rejects zero, unlike TryNonNegative, after the same finiteness check.
        /// </summary>
        private bool TryPositive(TextBox box, string field, out double value) { if (!TryFinite(box, field, out value)) return false; if (value <= 0.0) { Warn(Myglobals.TheLanguage == 1 ? "القيمة في " + field + " يجب أن تكون أكبر من صفر." : Myglobals.TheLanguage == 2 ? "Значение в " + field + " должно быть больше нуля." : "The value in " + field + " must be greater than zero."); return false; } return true; }
        private bool TryNonNegative(TextBox box, string field, out double value) { if (!TryFinite(box, field, out value)) return false; if (value < 0.0) { Warn(Myglobals.TheLanguage == 1 ? "القيمة في " + field + " لا تقبل عدداً سالباً." : Myglobals.TheLanguage == 2 ? "Значение в " + field + " не может быть отрицательным." : "The value in " + field + " cannot be negative."); return false; } return true; }
        /// <summary>
        /// Tries the current culture first, then the invariant one. "0.5" is therefore accepted
        /// even under a comma-decimal culture, where NumberStyles.Float rejects it.
        /// </summary>
        private static bool TryParse(string text, out double value) { if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true; return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value); }
        private string BadNumber(string field) { return Myglobals.TheLanguage == 1 ? "القيمة في " + field + " ليست رقماً." : Myglobals.TheLanguage == 2 ? "Значение в " + field + " не является числом." : "The value in " + field + " is not a number."; }
        /// <summary>
        /// Warnings use the dialog caption as their title and are modal to this form.
        /// </summary>
        private void Warn(string message) { MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }
}
