/*
 * Shows a cable strength check report and applies batch pretension changes to selected cables,
 * with all visible text supplied by the localized properties of CableCheckText. CableCheckForm
 * reads the user's chosen combinations and options, passes them to AMSAPI.CheckCables, and fills a
 * read-only grid, a summary label and a list of unchecked cases from the returned report. RunCheck
 * records LastReport or LastError instead of throwing, and a warning banner appears whenever the
 * analysis is not current or the check fails. CablePretensionBatchForm turns a typed value and a
 * mode (set, scale or add) into one AMSAPI call over the whole cable selection. Both forms refresh
 * the model views afterwards and ignore any failure from that refresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Every property is computed on each read rather than cached, so a form that calls
    /// ApplyLanguage again picks up the current language.
    /// </summary>
    public static class CableCheckText
    {
        /// <summary>
        /// Texts are always passed in English, Arabic, Russian order; every property below follows
        /// that order.
        /// </summary>
        private static string T(string en, string ar, string ru) { return UiLang.T(en, ar, ru); }

        public static string MenuCheck { get { return T("Cable Check...", "تحقق الكابلات...", "Проверка кабелей..."); } }
        public static string MenuBatch { get { return T("Batch Pretension...", "شد مسبق جماعي...", "Групповое преднатяжение..."); } }

        public static string Title { get { return T("Cable Strength Check", "تحقق مقاومة الكابلات", "Проверка прочности кабелей"); } }
        public static string Combos { get { return T("Combinations to check", "التوافيق المراد تحققها", "Проверяемые сочетания"); } }
        public static string IncludePatterns { get { return T("Include load patterns", "تضمين أنماط التحميل", "Включить загружения"); } }
        public static string SlackRatio { get { return T("Report ratio for slack cables", "حساب النسبة للكابلات المرتخية", "Коэффициент для провисших кабелей"); } }
        public static string Run { get { return T("Run Check", "تنفيذ التحقق", "Выполнить проверку"); } }
        public static string SelectAll { get { return T("All", "الكل", "Все"); } }
        public static string SelectNone { get { return T("None", "لا شيء", "Ничего"); } }
        public static string NotCurrent { get { return T("The analysis is not current. Run the analysis before checking cables.",
            "التحليل غير محدّث. شغّل التحليل قبل تحقق الكابلات.",
            "Расчёт не актуален. Выполните расчёт перед проверкой кабелей."); } }
        public static string NoCables { get { return T("The model has no cables.", "لا يحتوي النموذج على كابلات.", "В модели нет кабелей."); } }
        public static string NotChecked { get { return T("Cases not checked", "حالات لم يتم تحققها", "Непроверенные случаи"); } }
        public static string MaxRatio { get { return T("Max ratio", "أقصى نسبة", "Макс. коэффициент"); } }

        // Grid
        public static string ColCable { get { return T("Cable", "الكابل", "Кабель"); } }
        public static string ColDef { get { return T("Definition", "التعريف", "Определение"); } }
        public static string ColB { get { return T("B (kN)", "B (kN)", "B (кН)"); } }
        public static string ColSF { get { return T("SF", "معامل الأمان", "Коэф. запаса"); } }
        public static string ColTmax { get { return T("Tmax (kN)", "Tmax (kN)", "Tmax (кН)"); } }
        public static string ColEnd { get { return T("End", "الطرف", "Конец"); } }
        public static string ColCase { get { return T("Governing case", "الحالة الحاكمة", "Определяющий случай"); } }
        public static string ColRatio { get { return T("Ratio", "النسبة", "Коэффициент"); } }
        public static string ColStatus { get { return T("Status", "الحالة", "Статус"); } }

        public static string StOk { get { return T("OK", "مقبول", "OK"); } }
        public static string StOver { get { return T("Overstressed", "إجهاد زائد", "Перенапряжён"); } }
        public static string StSlack { get { return T("Slack", "مرتخٍ", "Провис"); } }
        public static string StNotChecked { get { return T("Not checked", "لم يُتحقق", "Не проверен"); } }

        public static string KindLinear { get { return T("Linear Add", "جمع خطي", "Линейная сумма"); } }
        public static string KindOther { get { return T("not solved for cables", "غير محلولة للكابلات", "не рассчитано для кабелей"); } }

        // Properties dialog
        public static string Breaking { get { return T("Breaking strength B (kN)", "مقاومة الكسر B (kN)", "Разрывное усилие B (кН)"); } }
        public static string SafetyFactor { get { return T("Safety factor SF", "معامل الأمان SF", "Коэффициент запаса SF"); } }
        public static string BadB { get { return T("Breaking strength must be zero (not set) or positive.",
            "يجب أن تكون مقاومة الكسر صفراً (غير محددة) أو موجبة.",
            "Разрывное усилие должно быть нулём (не задано) или положительным."); } }
        public static string BadSF { get { return T("Safety factor must be positive.",
            "يجب أن يكون معامل الأمان موجباً.", "Коэффициент запаса должен быть положительным."); } }

        // Batch pretension dialog
        public static string BatchTitle { get { return T("Batch Cable Pretension", "شد مسبق جماعي للكابلات", "Групповое преднатяжение кабелей"); } }
        /// <summary>
        /// The {0} placeholder is filled with the number of selected cables by string.Format in the
        /// batch form's ApplyLanguage.
        /// </summary>
        public static string BatchCount { get { return T("Selected cables: {0}", "الكابلات المحددة: {0}", "Выбрано кабелей: {0}"); } }
        public static string ModeSet { get { return T("Set tension T", "تعيين الشد T", "Задать натяжение T"); } }
        public static string ModeScale { get { return T("Scale tension by factor", "ضرب الشد بمعامل", "Умножить натяжение на коэффициент"); } }
        public static string ModeAdd { get { return T("Add to tension", "إضافة إلى الشد", "Добавить к натяжению"); } }
        public static string ValueKn { get { return T("Value (kN)", "القيمة (kN)", "Значение (кН)"); } }
        public static string ValueFactor { get { return T("Factor", "المعامل", "Коэффициент"); } }
        public static string Convert { get { return T("Convert cables defined by L0 / sag from their current L0",
            "تحويل الكابلات المعرفة بـ L0 / الترخيم من L0 الحالي",
            "Преобразовать кабели, заданные L0 / стрелой, из текущего L0"); } }

        /// <summary>
        /// Shown in the batch dialog's note box to explain what the Set mode tension value refers
        /// to.
        /// </summary>
        public static string F2Note
        {
            get
            {
                return T(
                    "T = tension at the chosen end (I/J) of the cable hanging under its own weight between the " +
                    "UNDEFORMED joint positions; the analysed tension differs once supports move or other loads act.",
                    "T = الشد عند الطرف المختار (I/J) للكابل المعلّق تحت وزنه الذاتي بين مواضع العقد غير المشوّهة؛ " +
                    "ويختلف الشد الناتج عن التحليل عند تحرك المساند أو تأثير أحمال أخرى.",
                    "T = натяжение на выбранном конце (I/J) кабеля, висящего под собственным весом между " +
                    "НЕДЕФОРМИРОВАННЫМИ положениями узлов; расчётное натяжение отличается при смещении опор или действии других нагрузок.");
            }
        }

        public static string BadValue { get { return T("Enter a valid number.", "أدخل رقماً صحيحاً.", "Введите корректное число."); } }
        public static string Applied { get { return T("Pretension updated for {0} cable(s). The analysis results were cleared.",
            "تم تحديث الشد المسبق لـ {0} كابل. تم مسح نتائج التحليل.", "Преднатяжение обновлено для {0} кабелей. Результаты расчёта очищены."); } }

        /// <summary>
        /// Any status other than Ok, Overstressed or Slack, including NotChecked, falls to the "Not
        /// checked" text.
        /// </summary>
        public static string Status(CableCheckStatus s)
        {
            switch (s)
            {
                case CableCheckStatus.Ok: return StOk;
                case CableCheckStatus.Overstressed: return StOver;
                case CableCheckStatus.Slack: return StSlack;
                default: return StNotChecked;
            }
        }

        /// <summary>Reason strings are recorded in English by AMSAPI; translate the known ones only.</summary>
        public static string Reason(string r)
        {
            // A null or empty reason becomes an empty string, so the unchecked-case line ends
            // right after the case name and colon.
            if (string.IsNullOrEmpty(r)) return "";
            // Probe call: the three language tags go in as the texts, so a result of "en" means
            // English is active and the recorded English reason is returned unchanged.
            if (UiLang.T("en", "ar", "ru") == "en") return r;
            // Prefix tests are ordinal so that culture rules cannot change the match; the English
            // slot of each T call is the original reason, which only acts as a fallback here.
            if (r.StartsWith("not a combination of the model", StringComparison.Ordinal))
                return T(r, "ليست توفيقة في النموذج", "не является сочетанием модели");
            // This Contains test runs before the "not checked:" prefix tests, so a reason that
            // names a combination type and says it has no nonlinear result is caught here and gets
            // the type appended by Tail.
            if (r.Contains("has no nonlinear cable result"))
                return T(r, "لم يُتحقق: هذا النوع من التوافيق ليس له نتيجة كابلات لاخطية (تُحل الأنماط وتوافيق الجمع الخطي فقط)",
                          "не проверено: для этого типа сочетания нет нелинейного результата кабелей (решаются только загружения и линейные сочетания)") + Tail(r);
            if (r.Contains("did not converge"))
                return T(r, "لم يُتحقق: حل الكابل لم يتقارب", "не проверено: решение для кабеля не сошлось");
            // Paren keeps any parenthesized detail from the English reason, such as a cable or end
            // reference, after the translated text.
            if (r.StartsWith("not checked: incomplete cable result", StringComparison.Ordinal))
                return T(r, "لم يُتحقق: نتيجة كابل غير مكتملة", "не проверено: неполный результат кабеля") + Paren(r);
            if (r.StartsWith("not checked: no cable result", StringComparison.Ordinal))
                return T(r, "لم يُتحقق: لا توجد نتيجة كابل", "не проверено: нет результата кабеля") + Paren(r);
            // Reasons matching none of the known patterns are shown in English.
            return r;
        }

        /// <summary>
        /// Returns a space followed by everything from the first '(' to the end of the string, or
        /// an empty string when there is no parenthesis.
        /// </summary>
        private static string Paren(string r)
        {
            int i = r.IndexOf('(');
            return i >= 0 ? " " + r.Substring(i) : "";
        }

        /// <summary>
        /// Extracts the text between "not checked: " and " combination" in square brackets. For
        /// example, "not checked: Envelope combination has no nonlinear cable result" gives i = 0
        /// and j = 21, so Substring(13, 8) yields " [Envelope]".
        /// </summary>
        private static string Tail(string r)
        {
            int i = r.IndexOf("not checked: ", StringComparison.Ordinal);
            int j = r.IndexOf(" combination", StringComparison.Ordinal);
            // Requires at least one character between the prefix and " combination"; otherwise, or
            // when either marker is missing, nothing is appended.
            return i >= 0 && j > i + "not checked: ".Length
                ? " [" + r.Substring(i + "not checked: ".Length, j - i - "not checked: ".Length) + "]"
                : "";
        }
    }

    /// <summary>
    /// Run-on-request cable strength check.
    /// </summary>
    public sealed class CableCheckForm : Form
    {
        private readonly AMSAPI _api;
        /// <summary>
        /// Records whether the banner was requested; the label's own Visible property reads false
        /// while the form itself is hidden, so it cannot serve as this flag.
        /// </summary>
        private bool _bannerOn;

        /// <summary>
        /// Both are cleared at the start of every RunCheck; after a run exactly one of them is set.
        /// </summary>
        public CableCheckReport LastReport { get; private set; }
        public string LastError { get; private set; }

        public DataGridView Grid { get { return _grid; } }
        public ListBox NotCheckedList { get { return _notChecked; } }
        public CheckedListBox CombinationList { get { return _combos; } }
        public CheckBox IncludePatternsBox { get { return _patterns; } }
        public CheckBox SlackRatioBox { get { return _slack; } }
        public Label NotCurrentBanner { get { return _banner; } }

        private readonly Label _lblCombos = new Label { AutoSize = true };
        private readonly CheckedListBox _combos = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
        private readonly Button _all = new Button();
        private readonly Button _none = new Button();
        private readonly CheckBox _patterns = new CheckBox { AutoSize = true, Checked = false };
        private readonly CheckBox _slack = new CheckBox { AutoSize = true, Checked = false };
        private readonly Button _run = new Button();
        /// <summary>
        /// Hidden at first; the banner is shown for a stale analysis and also reused to display
        /// error messages from a failed check.
        /// </summary>
        private readonly Label _banner = new Label { AutoSize = false, ForeColor = Color.DarkRed,
            BackColor = Color.FromArgb(255, 240, 200), Visible = false, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4) };
        private readonly Label _summary = new Label { AutoSize = true };
        private readonly DataGridView _grid = new DataGridView();
        private readonly Label _lblNot = new Label { AutoSize = true };
        private readonly ListBox _notChecked = new ListBox { IntegralHeight = false, HorizontalScrollbar = true };
        private readonly Button _close = new Button();

        /// <summary>
        /// Captured once when the class is first used, so later changes to the thread culture do
        /// not affect number formatting in this form.
        /// </summary>
        private static readonly CultureInfo Cc = CultureInfo.CurrentCulture;
        /// <summary>
        /// Background for rows whose ratio exceeds 1.0.
        /// </summary>
        public static readonly Color OverColor = Color.FromArgb(255, 205, 205);

        /// <summary>Combination names behind the checkbox list, index-aligned.</summary>
        private readonly List<string> _comboNames = new List<string>();

        /// <summary>
        /// Builds the layout, wires the events, then localizes the text, lists the combinations and
        /// sets the banner; it does not run the check itself.
        /// </summary>
        public CableCheckForm(AMSAPI api)
        {
            if (api == null) throw new ArgumentNullException("api");
            _api = api;
            Font = new Font("Tahoma", 8.25f);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            ClientSize = new Size(900, 560);
            MinimumSize = new Size(700, 450);
            // Language setting 1 turns on right-to-left layout, which mirrors the fixed
            // coordinates used below.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            // The top panel holds the combination list and options at fixed pixel positions; only
            // the grid and the unchecked list resize with the form.
            Panel top = new Panel { Dock = DockStyle.Top, Height = 150 };
            _lblCombos.Location = new Point(10, 8);
            _combos.SetBounds(10, 26, 330, 112);
            _all.SetBounds(348, 26, 70, 23);
            _none.SetBounds(348, 54, 70, 23);
            _patterns.Location = new Point(440, 28);
            _slack.Location = new Point(440, 54);
            _run.SetBounds(440, 90, 120, 27);
            _summary.Location = new Point(575, 96);
            top.Controls.AddRange(new Control[] { _lblCombos, _combos, _all, _none, _patterns, _slack, _run, _summary });

            _banner.Dock = DockStyle.Top;
            _banner.Height = 26;

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 140, Width = ClientSize.Width };
            _lblNot.Location = new Point(10, 4);
            _notChecked.SetBounds(10, 22, 780, 80);
            _notChecked.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _close.SetBounds(800, 106, 85, 25);
            _close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _notChecked.Width = 875;
            bottom.Controls.AddRange(new Control[] { _lblNot, _notChecked, _close });

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.BackgroundColor = SystemColors.Window;
            // Columns get fixed internal names; ApplyLanguage replaces their header text by index,
            // and Fill writes cells in this same order, with the ratio at index 7.
            foreach (string h in new[] { "Cable", "Def", "B", "SF", "Tmax", "End", "Case", "Ratio", "Status" })
                _grid.Columns.Add(h, h);

            // Docked controls are laid out in reverse order of addition. The grid is added first
            // so that it fills whatever space the top panel, banner and bottom panel leave, and
            // top is added after the banner so that it sits above it.
            Controls.Add(_grid);
            Controls.Add(bottom);
            Controls.Add(_banner);
            Controls.Add(top);

            // Escape and the Close button both end the modal dialog with Cancel.
            CancelButton = _close;
            _close.DialogResult = DialogResult.Cancel;

            _run.Click += (_, __) => RunCheck();
            // All and None check or uncheck every list entry, including combinations of kinds the
            // check does not solve.
            _all.Click += (_, __) => { for (int i = 0; i < _combos.Items.Count; i++) _combos.SetItemChecked(i, true); };
            _none.Click += (_, __) => { for (int i = 0; i < _combos.Items.Count; i++) _combos.SetItemChecked(i, false); };
            // Selecting a row highlights its cable in the model views. The Visible test skips the
            // selection changes that occur while RunCheck fills the grid before the dialog is
            // shown.
            _grid.SelectionChanged += (_, __) =>
            {
                if (_grid.SelectedRows.Count == 0 || !Visible) return;
                CableCheckRow r = _grid.SelectedRows[0].Tag as CableCheckRow;
                if (r != null) { CableUi.Highlight = r.Cable; try { CableUi.RefreshViews(); } catch { } }
            };

            // ApplyLanguage must run after the nine columns exist, because it indexes them.
            ApplyLanguage();
            FillCombos();
            UpdateBanner();
        }

        /// <summary>Modal entry point: check if the analysis is current, show the report.</summary>
        public static void ShowFor(IWin32Window owner, AMSAPI api)
        {
            // Unlike the constructor, a null api returns quietly and shows nothing.
            if (api == null) return;
            using (CableCheckForm f = new CableCheckForm(api))
            {
                // The check runs before display only when the analysis is current; otherwise the
                // dialog opens empty with the banner that the constructor already turned on.
                if (f.IsCurrent()) f.RunCheck();
                f.ShowDialog(owner);
            }
            // Views are refreshed once more after the dialog is disposed; refresh errors are
            // swallowed.
            try { CableUi.RefreshViews(); } catch { }
        }

        private void ApplyLanguage()
        {
            Text = CableCheckText.Title;
            _lblCombos.Text = CableCheckText.Combos;
            _all.Text = CableCheckText.SelectAll;
            _none.Text = CableCheckText.SelectNone;
            _patterns.Text = CableCheckText.IncludePatterns;
            _slack.Text = CableCheckText.SlackRatio;
            _run.Text = CableCheckText.Run;
            _banner.Text = CableCheckText.NotCurrent;
            _lblNot.Text = CableCheckText.NotChecked;
            _close.Text = UiLang.Close;
            string[] h = new[] { CableCheckText.ColCable, CableCheckText.ColDef, CableCheckText.ColB,
                                 CableCheckText.ColSF, CableCheckText.ColTmax, CableCheckText.ColEnd,
                                 CableCheckText.ColCase, CableCheckText.ColRatio, CableCheckText.ColStatus };
            // Relies on the grid having exactly these nine columns in the same order as the array.
            for (int c = 0; c < h.Length; c++) _grid.Columns[c].HeaderText = h[c];
        }

        /// <summary>
        /// Rebuilds the combination list from the model store, keeping _comboNames aligned with the
        /// list items by adding to both in the same pass.
        /// </summary>
        private void FillCombos()
        {
            _combos.Items.Clear();
            _comboNames.Clear();
            try
            {
                foreach (Classes.StructuralLoadCombination combo in StructuralModelStore.Instance.Model.LoadCombinations)
                {
                    // Entries without a name are skipped entirely, so they appear in neither list
                    // and alignment is preserved.
                    if (combo == null || string.IsNullOrEmpty(combo.Name)) continue;
                    // Only combinations parsed as linear are pre-checked; all others are listed,
                    // unchecked, with their type and the "not solved" note.
                    bool linear = AMSAPI.ParseComboKind(combo.Type) == ComboKind.Linear;
                    _comboNames.Add(combo.Name);
                    // The display text adds the kind in parentheses, which is why the bare name
                    // has to be kept separately in _comboNames.
                    _combos.Items.Add(combo.Name + "  (" + (linear ? CableCheckText.KindLinear : combo.Type + " - " + CableCheckText.KindOther) + ")", linear);
                }
            }
            catch { }
        }

        /// <summary>
        /// A throwing IsAnalysisCurrent is treated as "not current", so the check is refused
        /// instead of raising an error.
        /// </summary>
        private bool IsCurrent()
        {
            try { return _api.IsAnalysisCurrent; } catch { return false; }
        }

        /// <summary>
        /// Reports the state set through SetBanner rather than the label's visibility.
        /// </summary>
        public bool NotCurrentShown { get { return _bannerOn; } }

        private void SetBanner(bool on)
        {
            _bannerOn = on;
            _banner.Visible = on;
        }

        /// <summary>
        /// Hides the banner when the analysis is current and shows it otherwise.
        /// </summary>
        private void UpdateBanner()
        {
            SetBanner(!IsCurrent());
        }

        /// <summary>
        /// Returns names in list order; an empty result is passed on to the check as is.
        /// </summary>
        public List<string> SelectedCombinations()
        {
            List<string> r = new List<string>();
            // The loop stops at the shorter of the two lists, so a mismatch between them cannot
            // cause an out-of-range read.
            for (int i = 0; i < _combos.Items.Count && i < _comboNames.Count; i++)
                if (_combos.GetItemChecked(i)) r.Add(_comboNames[i]);
            return r;
        }

        /// <summary>Runs the check; sets LastReport / LastError instead of throwing.</summary>
        public bool RunCheck()
        {
            // Earlier results are cleared first, so a failed or refused run leaves an empty grid
            // rather than stale rows.
            LastError = null;
            LastReport = null;
            _grid.Rows.Clear();
            _notChecked.Items.Clear();
            _summary.Text = "";
            UpdateBanner();
            // Stops before calling the API when the analysis is stale, returning false with the
            // localized "not current" message.
            if (!IsCurrent()) { LastError = CableCheckText.NotCurrent; return false; }
            CableCheckReport rep;
            try
            {
                CableCheckOptions o = new CableCheckOptions
                {
                    IncludePatterns = _patterns.Checked,
                    Combinations = SelectedCombinations(),
                    RatioForSlackCables = _slack.Checked
                };
                // Options are read from the controls at run time, so later changes to the
                // checkboxes only take effect on the next run.
                rep = _api.CheckCables(o);
            }
            catch (InvalidOperationException ex)
            {
                // A state error whose message mentions "not current" (compared case-insensitively)
                // is shown with the localized banner text; any other message is shown verbatim.
                SetBanner(true);
                LastError = ex.Message.IndexOf("not current", StringComparison.OrdinalIgnoreCase) >= 0
                    ? CableCheckText.NotCurrent : ex.Message;
                _banner.Text = LastError;
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with its raw message in the banner and in
                // LastError.
                LastError = ex.Message;
                _banner.Text = ex.Message;
                SetBanner(true);
                return false;
            }
            // The banner text may still hold an earlier error message, so it is reset to the
            // standard text; visibility was already set by UpdateBanner.
            _banner.Text = CableCheckText.NotCurrent;
            LastReport = rep;
            Fill(rep);
            return true;
        }

        /// <summary>
        /// Converts newtons to kilonewtons with up to three decimals; for example, 250500 N is
        /// shown as "250.5". NaN is shown as "-".
        /// </summary>
        private static string Kn(double n) { return double.IsNaN(n) ? "-" : (n / 1000.0).ToString("0.###", Cc); }

        /// <summary>
        /// Falls back to the numeric index when the definition store has no entry, the name is
        /// empty or the lookup throws.
        /// </summary>
        private string DefName(int i)
        {
            try
            {
                Classes.StructuralCableDefinition d;
                if (Core.Model.CableDefinitionStoreAccess.TryGet(i, out d) && d != null && !string.IsNullOrEmpty(d.Name))
                    return d.Name;
            }
            catch { }
            return i.ToString(Cc);
        }

        /// <summary>
        /// Adds one grid row per report row, then lists the unchecked cases and sets the summary.
        /// </summary>
        private void Fill(CableCheckReport rep)
        {
            foreach (CableCheckRow r in rep.Rows)
            {
                // An end is shown only when both a tension value and a governing case exist;
                // GoverningEnd 1 shows J and any other value shows I.
                bool govern = !double.IsNaN(r.Tmax) && !string.IsNullOrEmpty(r.GoverningCase);
                // A breaking strength of zero or less means "not set" and is shown as "-"; the
                // safety factor is always printed.
                int idx = _grid.Rows.Add(
                    r.Cable.ToString(Cc),
                    DefName(r.DefinitionIndex),
                    r.BreakingStrength > 0 ? Kn(r.BreakingStrength) : "-",
                    r.SafetyFactor.ToString("0.##", Cc),
                    Kn(r.Tmax),
                    govern ? (r.GoverningEnd == 1 ? CableUi.TxtEndJ : CableUi.TxtEndI) : "-",
                    string.IsNullOrEmpty(r.GoverningCase) ? "-" : r.GoverningCase,
                    double.IsNaN(r.Ratio) ? "-" : r.Ratio.ToString("0.000", Cc),
                    CableCheckText.Status(r.Status) +
                        (r.SlackCases.Count > 0 && r.Status != CableCheckStatus.Slack
                            ? " / " + CableCheckText.StSlack : ""));
                DataGridViewRow row = _grid.Rows[idx];
                // The report row is kept on the grid row so that the selection handler can find
                // the cable to highlight.
                row.Tag = r;
                // Warnings come first, then one "Slack: case" line per slack case; all lines share
                // one tooltip set on every cell of the row.
                string tip = string.Join("\n", r.Warnings.Concat(r.SlackCases.Select(s => CableCheckText.StSlack + ": " + s)));
                if (tip.Length > 0) { foreach (DataGridViewCell c in row.Cells) c.ToolTipText = tip; }

                // Overstress colouring depends only on the ratio being above 1.0, not on the
                // status value; a NaN ratio never matches.
                if (!double.IsNaN(r.Ratio) && r.Ratio > 1.0)
                {
                    row.DefaultCellStyle.BackColor = OverColor;
                    row.Cells[7].Style.ForeColor = Color.DarkRed;
                    row.Cells[7].Style.Font = new Font(Font, FontStyle.Bold);
                }
                else if (r.Status == CableCheckStatus.NotChecked || r.Status == CableCheckStatus.Slack)
                {
                    // Rows that were not checked or are slack are greyed out, unless the
                    // overstress branch above has already applied.
                    row.DefaultCellStyle.ForeColor = Color.DimGray;
                }
            }

            // Only cases flagged as not checked are listed, each as "name: reason" with the reason
            // translated where known.
            foreach (CableCheckCase c in rep.Cases)
                if (!c.Checked) _notChecked.Items.Add(c.Name + ": " + CableCheckText.Reason(c.Reason));

            // With no rows the summary says the model has no cables; otherwise it shows the
            // report's maximum ratio, or "-" when that is NaN.
            if (rep.Rows.Count == 0)
                _summary.Text = CableCheckText.NoCables;
            else
                _summary.Text = CableCheckText.MaxRatio + " = " +
                    (double.IsNaN(rep.MaxRatio) ? "-" : rep.MaxRatio.ToString("0.000", Cc));
        }
    }

    /// <summary>
    /// Batch cable pretension (F2-style), applied to every selected cable.
    /// </summary>
    public sealed class CablePretensionBatchForm : Form
    {
        /// <summary>
        /// The numeric values match the order of the three radio buttons.
        /// </summary>
        public enum BatchMode
        {
            Set = 0,
            Scale = 1,
            Add = 2
        }

        private readonly AMSAPI _api;
        /// <summary>
        /// The cable numbers passed to every AMSAPI call; null is replaced by an empty array, which
        /// Apply then rejects.
        /// </summary>
        private readonly int[] _cables;

        public string LastError { get; private set; }

        public Label NoteLabel { get { return _note; } }

        private readonly Label _count = new Label { AutoSize = true };
        private readonly RadioButton _rbSet = new RadioButton { AutoSize = true, Checked = true };
        private readonly RadioButton _rbScale = new RadioButton { AutoSize = true };
        private readonly RadioButton _rbAdd = new RadioButton { AutoSize = true };
        private readonly Label _lblValue = new Label { AutoSize = true };
        private readonly TextBox _value = new TextBox { Width = 120 };
        private readonly Label _lblEnd = new Label { AutoSize = true };
        private readonly ComboBox _end = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckBox _convert = new CheckBox { AutoSize = false, Width = 420, Height = 32 };
        private readonly Label _note = new Label
        {
            AutoSize = false,
            Width = 430,
            Height = 64,
            ForeColor = Color.DimGray,
            BorderStyle = BorderStyle.FixedSingle,
            Padding = new Padding(3)
        };
        private readonly Button _ok = new Button();
        private readonly Button _cancel = new Button();

        /// <summary>
        /// The dialog uses a fixed layout; OK is locked while the global analysis flag is 1.
        /// </summary>
        public CablePretensionBatchForm(AMSAPI api, int[] cables)
        {
            if (api == null) throw new ArgumentNullException("api");
            _api = api;
            _cables = cables ?? new int[0];

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 330);
            Font = new Font("Tahoma", 8.25f);
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            // Controls are stacked top to bottom by advancing y; the value and end fields sit at x
            // = 160, with their labels lowered 3 pixels to line up with them.
            int y = 12;
            Place(_count, 12, y); y += 26;
            Place(_rbSet, 12, y); y += 22;
            Place(_rbScale, 12, y); y += 22;
            Place(_rbAdd, 12, y); y += 30;

            Place(_lblValue, 12, y + 3);
            Place(_value, 160, y); y += 28;

            Place(_lblEnd, 12, y + 3);
            Place(_end, 160, y); y += 30;

            Place(_convert, 12, y); y += 36;
            Place(_note, 12, y); y += 74;

            _ok.SetBounds(270, y, 80, 25);
            _cancel.SetBounds(360, y, 80, 25);
            Controls.AddRange(new Control[] { _ok, _cancel });

            AcceptButton = _ok;
            CancelButton = _cancel;
            _cancel.DialogResult = DialogResult.Cancel;

            // The item order I, J matches the End property's 0 and 1.
            _end.Items.AddRange(new object[] { CableUi.TxtEndI, CableUi.TxtEndJ });
            _end.SelectedIndex = 0;

            _rbSet.CheckedChanged += (_, __) => ModeChanged();
            _rbScale.CheckedChanged += (_, __) => ModeChanged();
            _rbAdd.CheckedChanged += (_, __) => ModeChanged();

            // OK closes the dialog only when Apply succeeds; otherwise the dialog stays open and
            // any LastError is shown as a warning.
            _ok.Click += (_, __) =>
            {
                if (Apply(ReadValueOrNaN()))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (LastError != null)
                    Warn(LastError);
            };

            ApplyLanguage();
            ModeChanged();

            // While the flag is 1, OK is disabled and the value cannot be edited; Apply checks the
            // same flag again.
            if (Myglobals.IfAnalysis == 1)
            {
                _ok.Enabled = false;
                _value.ReadOnly = true;
            }
        }

        /// <summary>
        /// Sets the position and adds the control to the form in one step.
        /// </summary>
        private void Place(Control c, int x, int y)
        {
            c.Location = new Point(x, y);
            Controls.Add(c);
        }

        private void ApplyLanguage()
        {
            Text = CableCheckText.BatchTitle;
            _count.Text = string.Format(CableCheckText.BatchCount, _cables.Length);
            _rbSet.Text = CableCheckText.ModeSet;
            _rbScale.Text = CableCheckText.ModeScale;
            _rbAdd.Text = CableCheckText.ModeAdd;
            _lblEnd.Text = CableUi.TxtEnd;
            _convert.Text = CableCheckText.Convert;
            _note.Text = CableCheckText.F2Note;
            _ok.Text = UiLang.Ok;
            _cancel.Text = UiLang.Cancel;
        }

        /// <summary>
        /// The end choice applies only to Set, and the L0 conversion option applies only to Scale
        /// and Add, matching the arguments each API call takes.
        /// </summary>
        private void ModeChanged()
        {
            _lblValue.Text = _rbScale.Checked ? CableCheckText.ValueFactor : CableCheckText.ValueKn;
            _end.Enabled = _rbSet.Checked;
            _convert.Enabled = !_rbSet.Checked;
        }

        /// <summary>
        /// The getter falls back to Set when neither Scale nor Add is checked; the setter writes
        /// all three buttons.
        /// </summary>
        public BatchMode Mode
        {
            get { return _rbScale.Checked ? BatchMode.Scale : (_rbAdd.Checked ? BatchMode.Add : BatchMode.Set); }
            set
            {
                _rbSet.Checked = value == BatchMode.Set;
                _rbScale.Checked = value == BatchMode.Scale;
                _rbAdd.Checked = value == BatchMode.Add;
            }
        }

        /// <summary>0 = I, 1 = J (used by Set mode).</summary>
        public int End
        {
            // Any selection other than index 1 reads as I (0), and setting any value other than 1
            // selects I.
            get { return _end.SelectedIndex == 1 ? 1 : 0; }
            set { _end.SelectedIndex = value == 1 ? 1 : 0; }
        }

        /// <summary>
        /// Selects the conversion mode passed to the Scale and Add calls; Set ignores it.
        /// </summary>
        public bool ConvertFromL0
        {
            get { return _convert.Checked; }
            set { _convert.Checked = value; }
        }

        /// <summary>
        /// Tries the current culture first and the invariant culture second, so "2.5" is still
        /// accepted where the comma is the decimal separator. Text that neither culture parses
        /// gives NaN, which Apply rejects.
        /// </summary>
        private double ReadValueOrNaN()
        {
            double v;
            if (double.TryParse(_value.Text, System.Globalization.NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return v;
            if (double.TryParse(_value.Text, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
            return double.NaN;
        }

        /// <summary>Applies without showing UI; sets LastError on failure.</summary>
        public bool Apply(double value)
        {
            // Checks run in order: analysis lock, empty selection, then a value that is not
            // finite; each sets its own LastError.
            LastError = null;
            if (Myglobals.IfAnalysis == 1)
            {
                LastError = CableUi.TxtLocked;
                return false;
            }
            if (_cables.Length == 0)
            {
                LastError = CableUi.TxtNoSelected;
                return false;
            }
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                LastError = CableCheckText.BadValue;
                return false;
            }

            // Form values are kN; the model is N.
            CablePretensionConversion conv = ConvertFromL0
                ? CablePretensionConversion.ConvertFromL0
                : CablePretensionConversion.AsEntered;
            // Any exception from the API becomes LastError, and the method returns false.
            try
            {
                switch (Mode)
                {
                    case BatchMode.Set:
                        // Set and Add convert kN to N by multiplying by 1000, so 12.5 becomes
                        // 12500; Scale passes the factor unchanged because it has no unit.
                        _api.SetCablePretension(_cables, value * 1000.0, End);
                        break;
                    case BatchMode.Scale:
                        _api.ScaleCablePretension(_cables, value, conv);
                        break;
                    default:
                        _api.AddCablePretension(_cables, value * 1000.0, conv);
                        break;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
            // Views are redrawn only after a successful change; refresh errors do not affect the
            // result.
            try { CableUi.RefreshViews(); } catch { }
            return true;
        }

        /// <summary>
        /// The message is already localized, so the same text goes to all three language slots;
        /// MessageBox is the fallback if UiLang.MsgWarn throws.
        /// </summary>
        private void Warn(string msg)
        {
            try { UiLang.MsgWarn(msg, msg, msg); } catch { MessageBox.Show(this, msg, Text); }
        }
    }
}
