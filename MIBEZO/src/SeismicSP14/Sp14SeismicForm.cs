/*
 * Dialog that gathers seismic coefficients, the period, plan size, eccentricity, foundation-top
 * elevation and story masses, and runs the SP14 equivalent static calculation. Story names, levels
 * and count come from StructuralModelAnalysisBridge. Calc reads the grid bottom-up, keeps the
 * stories above the foundation that have mass, runs Compute, and writes η, S, V and Mt back into
 * the same rows. It also fills public fields indexed by story number, which the caller reads after
 * the dialog returns OK. Apply closes with OK only when Calc succeeds, so those fields are set
 * whenever OK is returned.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.SeismicSP14;

/* Dialog of the AMS SP14 calculator: building categories/coefficients (code-table
 * pickers), mode-1 period, optional mode shape, story masses, direction and torsion.
 * Calculate fills the grid and the report; "Apply to User Loads" calculates and hands
 * the story forces and torsion moments back to the caller. */

namespace MIBEZO.SeismicSP14
{
    public sealed class Sp14SeismicForm : Form
    {
        /// <summary>
        /// Language code from Myglobals.TheLanguage: 2 is Russian, 1 is Arabic, anything else is
        /// English. This matches Sp14Option.Text, so the picker texts follow the dialog's language.
        /// </summary>
        private readonly int lang;
        private string L(string en, string ru, string ar) { return lang == 2 ? ru : (lang == 1 ? ar : en); }
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Uses reflection to check whether AnalysisModel declares a field with that name; only the
        /// field's existence matters, not its value. When it exists, the base-mass row is hidden
        /// and the base mass is left out of C. Any reflection failure counts as false.
        /// </summary>
        internal static bool SolverBaseExcluded
        {
            get
            {
                try
                {
                    return typeof(AnalysisModel).GetField("EslFixB4BaseExcluded", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic) != null;
                }
                catch { return false; }
            }
        }

        private readonly ComboBox cbInt = new ComboBox();
        private readonly ComboBox cbSoil = new ComboBox();
        private readonly ComboBox cbK0 = new ComboBox();
        private readonly ComboBox cbK1 = new ComboBox();
        private readonly ComboBox cbKpsi = new ComboBox();
        private readonly ComboBox cbDir = new ComboBox();
        private readonly TextBox tbT1 = new TextBox();
        private readonly TextBox tbB = new TextBox();
        private readonly TextBox tbE = new TextBox();
        private readonly TextBox tbBase = new TextBox();
        /// <summary>
        /// Set to "0" even when its row is not shown, so it always holds a number.
        /// </summary>
        private readonly TextBox tbMb = new TextBox();
        private readonly CheckBox chk07 = new CheckBox();
        private readonly CheckBox chkTors = new CheckBox();
        private readonly DataGridView grid = new DataGridView();
        private readonly TextBox report = new TextBox();
        private readonly Button bCalc = new Button();
        private readonly Button bApply = new Button();
        private readonly Button bCancel = new Button();

        // results handed back to the caller (the analysis form)
        /// <summary>First-mode story forces [kN], indexed by story number.</summary>
        public double[] StoryForceKN;
        /// <summary>
        /// Indexed the same way as StoryForceKN. Every entry is 0 when Compute used an eccentricity
        /// of 0.
        /// </summary>
        public double[] StoryTorsionKNm;
        /// <summary>True when the seismic direction is Y, false for X.</summary>
        public bool DirectionY;
        /// <summary>Elevation of the foundation top [m].</summary>
        public double BaseElevation;
        /// <summary>Eccentricity actually used by the torsion moment (Mt = S*e).</summary>
        public double EccUsedM;
        public double PlanBM;          // building dimension B perpendicular to the load (SP14 5.16)
        /// <summary>AMS "User Coefficient" equivalent of this result; NaN when a mode shape was used.</summary>
        public double EquivalentC = double.NaN;
        /// <summary>
        /// Full report text of the last successful Calc, including the direction and the equivalent
        /// C note.
        /// </summary>
        public string LastReport = "";

        /// <param name="prefillMassT">story masses (t) indexed by story number, used to prefill the grid;
        /// the user must check them. Null = masses start at 0.</param>
        public Sp14SeismicForm(double[] prefillMassT) : this(prefillMassT, null) { }

        /// <summary>
        /// Controls are stacked top-down on a running y offset that AddRow and the later blocks
        /// advance. When applyText is not null it replaces the Apply button caption.
        /// </summary>
        public Sp14SeismicForm(double[] prefillMassT, string applyText)
        {
            lang = Myglobals.TheLanguage;
            Text = L("Seismic loads per SP 14.13330.2018 (equivalent static, cantilever model)", "Сейсмические нагрузки по СП 14.13330.2018 (консольная схема, 1-я форма)", "أحمال زلزالية حسب SP 14.13330.2018 (طريقة القوة المكافئة)");
            ClientSize = new Size(980, 748);
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9f);
            MinimizeBox = false; MaximizeBox = false; FormBorderStyle = FormBorderStyle.FixedDialog;
            if (lang == 1) RightToLeft = RightToLeft.Yes;

            int y = 12;
            AddRow(L("Design seismicity (points)", "Расчётная сейсмичность, баллы", "الشدة الزلزالية التصميمية"), cbInt, ref y);
            cbInt.Items.AddRange(new object[] { "7", "8", "9" });
            // Index 1 means 8 points. Calc converts the index with 7 + SelectedIndex, so the items
            // must stay in the order 7, 8, 9.
            cbInt.SelectedIndex = 1;
            AddRow(L("Soil category (seismic properties)", "Категория грунта по сейсмическим свойствам", "تصنيف التربة"), cbSoil, ref y);
            cbSoil.Items.AddRange(new object[] { "I - II", "III - IV" });
            cbSoil.SelectedIndex = 0;
            AddRow("K0 (" + L("Table 4.2", "табл. 4.2", "جدول 4.2") + ")", cbK0, ref y);
            // Default picks: K0 index 4 is pos.3 (1.0), K1 index 3 is RC frame (0.35), and Kψ
            // index 0 is other buildings (1.0).
            Fill(cbK0, Sp14Coefficients.K0, 4);
            AddRow("K1 (" + L("Table 5.2", "табл. 5.2", "جدول 5.2") + ")", cbK1, ref y);
            Fill(cbK1, Sp14Coefficients.K1, 3);
            AddRow("Kψ (" + L("Table 5.3", "табл. 5.3", "جدول 5.3") + ")", cbKpsi, ref y);
            Fill(cbKpsi, Sp14Coefficients.Kpsi, 0);
            AddRow(L("T1 in this direction, s (from modal analysis)", "T1 в данном направлении, с (из модального расчёта)", "الدور الأول T1 بالثانية (من التحليل الديناميكي)"), tbT1, ref y);
            tbT1.Text = "0.3";
            AddRow(L("Load direction", "Направление нагрузки", "اتجاه الحمل"), cbDir, ref y);
            cbDir.Items.AddRange(new object[] { "X", "Y" });
            cbDir.SelectedIndex = 0;
            AddRow(L("Plan size B perpendicular to load, m", "Размер в плане B поперёк нагрузки, м", "بعد المسقط B العمودي على الحمل (م)"), tbB, ref y);
            tbB.Text = "0";
            AddRow(L("Torsion eccentricity e, m (5.16)", "Эксцентриситет e, м (п. 5.16)", "اللامركزية e (م)"), tbE, ref y);
            tbE.Text = "0";
            AddRow(L("Top of foundation elevation, m", "Отметка верхнего обреза фундамента, м", "منسوب أعلى الأساس (م)"), tbBase, ref y);
            // The foundation top starts at the level of story 0 from the model bridge.
            tbBase.Text = StructuralModelAnalysisBridge.GetStoryLevel(0).ToString("0.###", Inv);
            tbMb.Text = "0";
            // The base-mass row exists only when the probed field is absent, because it is ignored
            // otherwise.
            if (!SolverBaseExcluded)
                AddRow(L("Mass at the foundation-top level included in the AMS seismic weight, t", "Масса на отметке обреза фундамента, входящая в сейсмический вес AMS, т", "الكتلة عند منسوب أعلى الأساس المحسوبة في الوزن الزلزالي، طن"), tbMb, ref y);
            chkTors.Text = L("Add torsion M = S·e", "Учитывать кручение M = S·e", "إضافة عزم الالتواء");
            chkTors.SetBounds(12, y, 300, 22);
            Controls.Add(chkTors);
            chk07.Text = L("Note 1 to 5.5: ×0.7 (seismicity raised only by soil III/IV, no microzoning)", "Прим. 1 к 5.5: ×0,7 (сейсмичность повышена только из-за грунтов III/IV, нет СМР)", "ملاحظة 1: ×0.7");
            chk07.SetBounds(320, y, 640, 22);
            Controls.Add(chk07);
            y += 30;

            grid.SetBounds(12, y, 956, 230);
            grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false; grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Columns.Add("st", L("Story", "Этаж", "الطابق")); grid.Columns.Add("z", L("Elevation, m", "Отметка, м", "المنسوب"));
            grid.Columns.Add("m", L("Mass, t (Table 5.1 loads)", "Масса, т (нагрузки по табл. 5.1)", "الكتلة (طن)"));
            grid.Columns.Add("ph", L("Mode shape X1 (optional)", "Форма X1 (необяз.)", "شكل النمط (اختياري)"));
            grid.Columns.Add("eta", "η"); grid.Columns.Add("s", "S, kN"); grid.Columns.Add("v", "V, kN"); grid.Columns.Add("mt", "Mt, kN·m");
            // Only the mass column (2) and the mode-shape column (3) stay editable. Name,
            // elevation and all result columns are read-only.
            for (int c = 0; c < 2; c++) grid.Columns[c].ReadOnly = true;
            for (int c = 4; c < 8; c++) grid.Columns[c].ReadOnly = true;
            // one row per story, top story first
            int nStories = StructuralModelAnalysisBridge.GetStoryNumbers();
            // Rows are added from the top story down, so grid row r holds story nStories − r. Calc
            // relies on this mapping in both directions.
            for (int s = nStories; s >= 1; s--)
            {
                // The prefill array is indexed by story number. An index past its end, or a value
                // ≤ 0, shows "0".
                double prefill = (prefillMassT != null && s < prefillMassT.Length) ? prefillMassT[s] : 0;
                grid.Rows.Add(StructuralModelAnalysisBridge.GetStoryName(s),
                    StructuralModelAnalysisBridge.GetStoryLevel(s).ToString("0.###", Inv),
                    (prefill > 0) ? prefill.ToString("0.###", Inv) : "0",
                    "", "", "", "", "");
            }
            Controls.Add(grid);
            y += 238;

            report.SetBounds(12, y, 956, 170);
            report.Multiline = true; report.ScrollBars = ScrollBars.Both; report.ReadOnly = true; report.WordWrap = false;
            report.Font = new Font("Consolas", 8.5f);
            report.Text = L("Masses: enter story masses formed from design loads × SP14 Table 5.1 factors. Prefilled values (if any) come from the diaphragm masses of the last analysis and must be checked.",
                            "Массы: введите массы этажей от расчётных нагрузок с коэффициентами табл. 5.1 СП 14. Предзаполненные значения (если есть) взяты из масс диафрагм последнего расчёта - проверьте их.",
                            "أدخل كتل الطوابق المحسوبة من الأحمال التصميمية مع معاملات الجدول 5.1.");
            Controls.Add(report);
            y += 178;

            bCalc.Text = L("Calculate", "Рассчитать", "احسب"); bCalc.SetBounds(12, y, 150, 30);
            bCalc.Click += delegate { Calc(); };
            Controls.Add(bCalc);
            bApply.Text = applyText ?? L("Apply to User Loads", "Перенести в нагрузки", "تطبيق على الأحمال"); bApply.SetBounds(600, y, 200, 30);
            // On failure Calc has already shown a message, and the dialog stays open.
            bApply.Click += delegate { if (Calc()) { DialogResult = DialogResult.OK; Close(); } };
            Controls.Add(bApply);
            bCancel.Text = L("Cancel", "Отмена", "إلغاء"); bCancel.SetBounds(818, y, 150, 30);
            bCancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
            Controls.Add(bCancel);
        }

        /// <summary>
        /// Every control is placed at x = 350 beside its label. Combo boxes become DropDownList, so
        /// SelectedIndex always points into the options array that Opt reads.
        /// </summary>
        private void AddRow(string label, Control c, ref int y)
        {
            Label l = new Label() { Text = label, AutoSize = false };
            l.SetBounds(12, y + 3, 330, 20); Controls.Add(l);
            c.SetBounds(350, y, 618, 24); Controls.Add(c);
            ComboBox cc = c as ComboBox; if (cc != null) cc.DropDownStyle = ComboBoxStyle.DropDownList;
            y += 28;
        }

        /// <summary>
        /// Items are added in array order, and the array is kept in Tag, so index k of the list
        /// maps back to opts[k].
        /// </summary>
        private void Fill(ComboBox cb, Sp14Option[] opts, int sel)
        {
            foreach (Sp14Option o in opts) cb.Items.Add(o.Text(lang));
            cb.SelectedIndex = sel;
            cb.Tag = opts;
        }

        /// <summary>
        /// Returns the coefficient value of the selected option rather than parsing the displayed
        /// text.
        /// </summary>
        private static double Opt(ComboBox cb) { return ((Sp14Option[])cb.Tag)[cb.SelectedIndex].Value; }

        /// <summary>
        /// Accepts a comma as the decimal mark, so "1,5" parses as 1.5. A null or blank string
        /// returns false.
        /// </summary>
        private static bool Num(string s, out double v)
        {
            s = (s ?? "").Trim().Replace(',', '.');
            return double.TryParse(s, NumberStyles.Float, Inv, out v);
        }

        /// <summary>
        /// Returns true only after Compute succeeds and the grid, public fields and report are all
        /// updated. Any exception, from parsing or from Compute, is shown to the user and gives
        /// false, and the public fields keep their previous values.
        /// </summary>
        private bool Calc()
        {
            try
            {
                int n = grid.Rows.Count;
                double baseZ, t1, planB, ecc, baseMass;
                // The base mass is 0 when the solver excludes it or the text does not parse; this
                // alone never causes an error.
                if (SolverBaseExcluded || !Num(tbMb.Text, out baseMass)) baseMass = 0;
                if (!Num(tbBase.Text, out baseZ) || !Num(tbT1.Text, out t1) || !Num(tbB.Text, out planB) || !Num(tbE.Text, out ecc))
                    throw new ArgumentException(L("Invalid number.", "Неверное число.", "رقم غير صالح."));

                System.Collections.Generic.List<double> xs = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> ms = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<double> ph = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<int> storyOf = new System.Collections.Generic.List<int>();
                bool shapeOk = true;
                // rows bottom-up (grid holds top-down): keep stories above the foundation only
                for (int row = n - 1; row >= 0; row--)
                {
                    // An elevation that does not parse is left as 0 and is then judged by the
                    // filter below.
                    double z; Num(Convert.ToString(grid.Rows[row].Cells[1].Value), out z);
                    double mt; if (!Num(Convert.ToString(grid.Rows[row].Cells[2].Value), out mt)) mt = 0;
                    // Stories with mass ≤ 0, or at or below the foundation top, are dropped. With
                    // baseZ = 0, a story at elevation 0 is skipped.
                    if (mt <= 0 || z - baseZ <= 1e-9) continue;
                    // Elevations are measured from the foundation top, so every x passed to
                    // Compute is positive.
                    xs.Add(z - baseZ);
                    // Grid masses are in t and Compute expects kg.
                    ms.Add(mt * 1000.0);
                    names.Add(Convert.ToString(grid.Rows[row].Cells[0].Value));
                    // Story number n − row. For example, with 5 rows the bottom row 4 is story 1.
                    storyOf.Add(n - row);
                    double p;
                    // One blank or invalid shape cell among the kept rows makes the whole shape
                    // unusable, and elevations are used instead.
                    if (Num(Convert.ToString(grid.Rows[row].Cells[3].Value), out p)) ph.Add(p); else shapeOk = false;
                }
                if (xs.Count == 0) throw new ArgumentException(L("Enter story masses above the foundation.", "Введите массы этажей выше фундамента.", "أدخل كتل الطوابق."));

                Sp14Input inp = new Sp14Input();
                inp.X = xs.ToArray();
                inp.MassKg = ms.ToArray();
                inp.ModeShape = (shapeOk && ph.Count == xs.Count) ? ph.ToArray() : null;
                inp.Names = names.ToArray();
                inp.T1 = t1;
                // Relies on the 7, 8, 9 item order set in the constructor.
                inp.Intensity = 7 + cbInt.SelectedIndex;
                inp.Soil = (cbSoil.SelectedIndex == 1) ? Sp14Soil.CategoryIII_IV : Sp14Soil.CategoryI_II;
                inp.K0 = Opt(cbK0); inp.K1 = Opt(cbK1); inp.Kpsi = Opt(cbKpsi);
                inp.Note1Factor07 = chk07.Checked;
                inp.PlanB = planB;
                inp.Torsion = chkTors.Checked;
                inp.EccM = ecc;

                Sp14Result r = Sp14EquivalentStatic.Compute(inp);

                // Created fresh on each run, so stories skipped this time read 0 rather than a
                // value from an earlier run.
                StoryForceKN = new double[n + 1];
                StoryTorsionKNm = new double[n + 1];
                for (int row = 0; row < n; row++)
                {
                    // Clears old results so that skipped rows do not show stale η, S, V or Mt.
                    for (int c = 4; c < 8; c++) grid.Rows[row].Cells[c].Value = "";
                }
                for (int i = 0; i < r.Levels.Count; i++)          // i = 0 is the lowest level
                {
                    int story = storyOf[i];
                    // Reverses the story numbering used when the level was collected.
                    int row = n - story;
                    Sp14Level l = r.Levels[i];
                    StoryForceKN[story] = l.S / 1000.0;
                    StoryTorsionKNm[story] = l.Mt / 1000.0;
                    grid.Rows[row].Cells[4].Value = l.Eta.ToString("0.0000", Inv);
                    grid.Rows[row].Cells[5].Value = (l.S / 1000.0).ToString("0.00", Inv);
                    grid.Rows[row].Cells[6].Value = (l.V / 1000.0).ToString("0.00", Inv);
                    grid.Rows[row].Cells[7].Value = (l.Mt / 1000.0).ToString("0.00", Inv);
                }
                DirectionY = (cbDir.SelectedIndex == 1);
                // C is defined only for the elevation-based distribution; with a user mode shape
                // it stays NaN.
                EquivalentC = (inp.ModeShape == null) ? Sp14EquivalentStatic.EquivalentUserCoefficient(r, baseMass * 1000.0) : double.NaN;
                BaseElevation = baseZ;
                EccUsedM = r.Ecc;
                PlanBM = planB;
                LastReport = r.Report(inp) +
                             (DirectionY ? "Direction: Y" : "Direction: X") + Environment.NewLine +
                             "NOT VERIFIED AS FULL CODE COMPLIANCE: equivalent static first-mode loads per SP14 5.5-5.8; check applicability (5.3, 5.8, 5.9)." + Environment.NewLine;
                // When the solver excludes the base, W uses only story masses; otherwise W also
                // includes the base mass that was entered.
                if (inp.ModeShape == null)
                    LastReport += (SolverBaseExcluded
                        ? string.Format(Inv, "Equivalent AMS 'User Coefficient' (K = 1): C = V / W = {0:0.000000}  (W = g x story masses above the foundation top; the foundation top must be the bottom story of the seismic load pattern)", Sp14EquivalentStatic.EquivalentUserCoefficient(r, 0.0))
                        : string.Format(Inv, "Equivalent AMS 'User Coefficient' (K = 1): C = V / W = {0:0.000000}  (W = g x (story masses + mass at the foundation top {1:0.###} t); the foundation top must be at elevation 0)", Sp14EquivalentStatic.EquivalentUserCoefficient(r, baseMass * 1000.0), baseMass)) + Environment.NewLine;
                LastReport += "Check the base shear in the analysis results.";
                // Normalizes line endings for the multiline TextBox. Each "\n" becomes a newline,
                // and the "\r\r" this produces from an existing "\r\n" is collapsed back.
                report.Text = LastReport.Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
                return true;
            }
            catch (Exception ex)
            {
                // The exception message is shown as a warning owned by this dialog, with the
                // dialog title as caption.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
    }
}
