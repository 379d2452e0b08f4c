/*
 * Two dialogs that edit or act on column design settings. The references dialog fills a code list
 * from ColumnDesignCodeCatalog.All and eight numeric boxes from Globals. Choosing another code
 * copies that code's pack into most of the boxes. Nothing reaches Globals until OK runs Apply,
 * which also marks the file changed, so Cancel or closing leaves Globals as it was. The quick
 * reinforcement dialog acts only through its owner: when the owner is a live ColumnDesignerForm
 * and theType is 0, Design calls that form's RunEnvelopeDesign, and the dialog closes either way.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Column design references: the design code and its strength-reduction factors,
    /// reinforcement ratio limits and bar spacing limits, kept in Globals. Picking a code loads
    /// its values; OK writes the edited values back.
    /// </summary>
    public class FramPreferencesFrame : Form
    {
        /// <summary>
        /// The list is drop-down only, so a code can only be picked from the catalog. Items are
        /// added in catalog order, which lets SelectedIndex index ColumnDesignCodeCatalog.All
        /// directly in both the change handler and Apply.
        /// </summary>
        private readonly ComboBox _code = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly NumericUpDown _phiT = Num(0.5m, 1m, 3);
        private readonly NumericUpDown _phiTies = Num(0.4m, 1m, 3);
        private readonly NumericUpDown _phiSpiral = Num(0.4m, 1m, 3);
        private readonly NumericUpDown _rhoMin = Num(0m, 0.1m, 4);
        private readonly NumericUpDown _rhoMax = Num(0m, 0.2m, 4);
        private readonly NumericUpDown _sMin = Num(0m, 1000m, 1);
        private readonly NumericUpDown _sMax = Num(0m, 2000m, 1);
        /// <summary>
        /// _loading is true only while LoadValues runs. Setting SelectedIndex there raises
        /// SelectedIndexChanged, and without this flag the handler would overwrite the stored
        /// Globals values with the pack's values before they were shown.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Boxes with three or more decimals step by 0.001 and the others by 1. Example: a ratio
        /// box with four decimals still steps by 0.001, and a spacing box with one decimal steps by
        /// 1 mm.
        /// </summary>
        private static NumericUpDown Num(decimal min, decimal max, int decimals)
        {
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Increment = decimals >= 3 ? 0.001m : 1m, Width = 100 };
        }

        /// <summary>
        /// TheLanguage 1 picks the Arabic text, 2 the Russian text, and any other value the English
        /// text.
        /// </summary>
        private static string T(string en, string ar, string ru)
        {
            return Myglobals.TheLanguage == 1 ? ar : (Myglobals.TheLanguage == 2 ? ru : en);
        }

        public FramPreferencesFrame()
        {
            Name = "FramPreferencesFrame";
            Text = T("Design references", "مراجع التصميم", "Нормы расчёта");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 330);

            TableLayoutPanel t = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            // With ColumnCount 2 the panel fills its cells left to right, so each call adds one
            // row: the label in the first column and the control in the second.
            Action<string, Control> row = (label, c) => { t.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }); t.Controls.Add(c); };
            foreach (ColumnDesignCodePack p in ColumnDesignCodeCatalog.All)
                _code.Items.Add(Myglobals.TheLanguage == 1 ? p.DisplayNameAr : (Myglobals.TheLanguage == 2 ? p.DisplayNameRu : p.DisplayNameEn));
            row(T("Code", "الكود", "Норма"), _code);
            row(T("φ tension controlled", "φ تحكم الشد", "φ растяжение"), _phiT);
            row(T("φ compression (ties)", "φ ضغط (أساور)", "φ сжатие (хомуты)"), _phiTies);
            row(T("φ compression (spiral)", "φ ضغط (حلزوني)", "φ сжатие (спираль)"), _phiSpiral);
            row(T("Min. reinforcement ratio", "أدنى نسبة تسليح", "Мин. процент армирования"), _rhoMin);
            row(T("Max. reinforcement ratio", "أقصى نسبة تسليح", "Макс. процент армирования"), _rhoMax);
            row(T("Min. bar spacing (mm)", "أدنى تباعد (مم)", "Мин. шаг (мм)"), _sMin);
            row(T("Max. bar spacing (mm)", "أقصى تباعد (مم)", "Макс. шаг (мм)"), _sMax);
            Controls.Add(t);

            // OK runs Apply through its Click handler, and its DialogResult then closes a modal
            // dialog. Cancel has no handler, so it closes without writing anything.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90, Left = 180, Top = 290 };
            Button cancel = new Button { Text = T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel, Width = 90, Left = 276, Top = 290 };
            ok.Click += (s, e) => Apply();
            Controls.Add(ok); Controls.Add(cancel);
            AcceptButton = ok; CancelButton = cancel;

            _code.SelectedIndexChanged += (s, e) =>
            {
                // Changes are ignored while LoadValues runs and when nothing is selected.
                if (_loading || _code.SelectedIndex < 0) return;
                ColumnDesignCodePack p = ColumnDesignCodeCatalog.All[_code.SelectedIndex];
                Set(_phiT, p.PhiTension); Set(_phiTies, p.PhiCompressionTies); Set(_phiSpiral, p.PhiCompressionSpiral);
                // Only these six boxes follow the pack. _sMin is not set here and keeps whatever
                // it shows.
                Set(_rhoMin, p.RhoMin); Set(_rhoMax, p.RhoMax); Set(_sMax, p.MaxBarSpacingMm);
            };
            LoadValues();
        }

        /// <summary>
        /// Negative values first become 0, and then the value is clamped into the box's range.
        /// Example: 1.2 in the φ tension box (0.5..1) shows 1, and −0.3 becomes 0 and then 0.5. A
        /// NaN, or a value beyond the decimal range, makes the cast throw.
        /// </summary>
        private static void Set(NumericUpDown box, double value)
        {
            decimal v = (decimal)Math.Max(0.0, value);
            box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, v));
        }

        private void LoadValues()
        {
            _loading = true;
            try
            {
                // An out-of-range Globals.codeNo falls back to the first catalog entry. Because
                // _loading is set, this selection does not load the pack, and the lines after it
                // show the stored values.
                _code.SelectedIndex = Globals.codeNo >= 0 && Globals.codeNo < _code.Items.Count ? Globals.codeNo : 0;
                Set(_phiT, Globals.FiTensionControlled); Set(_phiTies, Globals.FiCompressionControlledT); Set(_phiSpiral, Globals.FiCompressionControlledS);
                Set(_rhoMin, Globals.MinimumRatioOfReinforcing); Set(_rhoMax, Globals.MaximumRatioOfReinforcing);
                Set(_sMin, Globals.MinimumSpacingOfReinforcing); Set(_sMax, Globals.MaximumSpacingOfReinforcing);
            }
            finally { _loading = false; }
        }

        /// <summary>Writes the chosen code and the edited values to Globals.</summary>
        private void Apply()
        {
            // With no selection, catalog entry 0 is applied. The boxes are copied into Globals
            // after ApplySelected, so for these seven fields Globals ends up holding the dialog's
            // values.
            ColumnDesignCodeCatalog.ApplySelected(_code.SelectedIndex < 0 ? 0 : _code.SelectedIndex);
            Globals.FiTensionControlled = (double)_phiT.Value;
            Globals.FiCompressionControlledT = (double)_phiTies.Value;
            Globals.FiCompressionControlledS = (double)_phiSpiral.Value;
            Globals.MinimumRatioOfReinforcing = (double)_rhoMin.Value;
            Globals.MaximumRatioOfReinforcing = (double)_rhoMax.Value;
            Globals.MinimumSpacingOfReinforcing = (double)_sMin.Value;
            Globals.MaximumSpacingOfReinforcing = (double)_sMax.Value;
            // The file is flagged as changed on every OK, even when no value was edited.
            Myglobals.TheFileIsChanged = 1;
        }
    }

    /// <summary>
    /// Quick reinforcement of the column group open in the owning column designer: it runs the
    /// designer's envelope design over all stories. theType is the member kind (0 column).
    /// </summary>
    public class AamoodAutoReinforcement : Form
    {
        /// <summary>
        /// theType defaults to 0, the only value for which Design does anything.
        /// </summary>
        public int theType;

        public AamoodAutoReinforcement()
        {
            Name = "AamoodAutoReinforcement";
            Text = Myglobals.TheLanguage == 1 ? "تسليح سريع" : (Myglobals.TheLanguage == 2 ? "Быстрое армирование" : "Quick reinforcement");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 110);
            Label info = new Label
            {
                Left = 10, Top = 10, Width = 300, Height = 50,
                Text = Myglobals.TheLanguage == 1 ? "تصميم كل الطوابق لغلاف تراكيب التصميم." :
                       Myglobals.TheLanguage == 2 ? "Расчёт всех этажей по огибающей расчётных сочетаний." :
                       "Design every story for the envelope of the design combinations."
            };
            Button run = new Button { Text = Myglobals.TheLanguage == 1 ? "تصميم" : (Myglobals.TheLanguage == 2 ? "Расчёт" : "Design"), Left = 120, Top = 70, Width = 90 };
            Button close = new Button { Text = Myglobals.TheLanguage == 1 ? "إغلاق" : (Myglobals.TheLanguage == 2 ? "Закрыть" : "Close"), Left = 220, Top = 70, Width = 90 };
            run.Click += (s, e) =>
            {
                // When Owner is not a ColumnDesignerForm, has been disposed, or theType is not 0,
                // Design only closes the dialog.
                ColumnDesignerForm owner = Owner as ColumnDesignerForm;
                if (theType == 0 && owner != null && !owner.IsDisposed) owner.RunEnvelopeDesign();
                Close();
            };
            close.Click += (s, e) => Close();
            Controls.Add(info); Controls.Add(run); Controls.Add(close);
        }
    }
}
