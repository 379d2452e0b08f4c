using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
	/// <summary>
	/// The frame the Analyze result windows share: the case group with its step box, the
	/// component choice, the scale row and OK/Close. AnalysisModel finds the open window by name
	/// and its controls by the names given here (radioButton7, comboBox1, textBox1, textBox2).
	/// </summary>
	public abstract class ResultCaseForm : Form
	{
		protected RadioButton radioButton7, radioButton8;
		protected ComboBox comboBox1, comboBox2;
		/// <summary>The mode/step box (textBox1 or textBox2) and the scale box (textBox1).</summary>
		protected TextBox stepBox, scaleBox;
		protected RadioButton[] rbComp;

		protected ResultCaseForm(string name, string title, int height)
		{
			Name = name;
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(330, height);
		}

		/// <summary>Reads the choice, draws it and tells whether the window may close.</summary>
		protected abstract bool ApplyAndDraw();

		/// <summary>
		/// The Case/Combo choice over the cases and combinations in store order and the mode/step
		/// box; the saved 0-based choices are clamped.
		/// </summary>
		protected GroupBox LoadCaseGroup(string stepName, int patternOrCombination, int selectedCase, int savedStep, int selectedCombination)
		{
			var g = new GroupBox { Text = UiLang.T("Load Case/Load Combination", "حالة تحميل/تركيب تحميل", "Загружение/Комбинация"), Location = new Point(10, 8), Size = new Size(310, 96) };
			radioButton7 = new RadioButton { Name = "radioButton7", Text = UiLang.T("Case", "حالة", "Загружение"), Location = new Point(12, 20), AutoSize = true, Checked = true };
			radioButton8 = new RadioButton { Name = "radioButton8", Text = UiLang.T("Combo", "تركيب", "Комбинация"), Location = new Point(100, 20), AutoSize = true };
			comboBox1 = new ComboBox { Name = "comboBox1", Location = new Point(12, 48), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
			comboBox2 = new ComboBox { Name = "comboBox2", Location = new Point(12, 48), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
			var lblStep = new Label { Text = UiLang.T("Mode/Step", "النمط/الخطوة", "Форма/Шаг"), Location = new Point(222, 26), AutoSize = true };
			stepBox = new TextBox { Name = stepName, Location = new Point(222, 48), Width = 70, Text = Math.Max(1, savedStep).ToString() };
			g.Controls.AddRange(new Control[] { radioButton7, radioButton8, comboBox1, comboBox2, lblStep, stepBox });
			radioButton7.CheckedChanged += (s, e) => { comboBox1.Visible = radioButton7.Checked; comboBox2.Visible = !radioButton7.Checked; };

			for (int i = 1; i <= LoadsCase.Number; i++) comboBox1.Items.Add(LoadsStoreAccess.EnsureLoadCase(i).Name);
			for (int i = 1; i <= LoadsCombination.Number; i++) comboBox2.Items.Add(LoadsStoreAccess.EnsureLoadCombination(i).Name);
			if (comboBox1.Items.Count > 0) comboBox1.SelectedIndex = Math.Max(0, Math.Min(selectedCase, comboBox1.Items.Count - 1));
			if (comboBox2.Items.Count > 0) comboBox2.SelectedIndex = Math.Max(0, Math.Min(selectedCombination, comboBox2.Items.Count - 1));
			radioButton8.Enabled = comboBox2.Items.Count > 0;
			if (patternOrCombination == 2 && radioButton8.Enabled) radioButton8.Checked = true;
			return g;
		}

		/// <summary>Saves the choice of LoadCaseGroup in the same order and returns the step (1 or more).</summary>
		protected int SaveLoadCase(out int patternOrCombination, out int selectedCase, out int savedStep, out int selectedCombination)
		{
			patternOrCombination = radioButton7.Checked ? 1 : 2;
			selectedCase = Math.Max(0, comboBox1.SelectedIndex);
			savedStep = Step(1);
			selectedCombination = Math.Max(0, comboBox2.SelectedIndex);
			return savedStep;
		}

		/// <summary>
		/// The one pushover case of the analysis, named after its load pattern, and its saved 0-based
		/// step in textBox2, or the preferred display step when none is saved.
		/// </summary>
		protected GroupBox PushOverGroup(int savedStep)
		{
			var g = new GroupBox { Text = UiLang.T("Pushover Case", "حالة الدفع التدريجي", "Загружение Pushover"), Location = new Point(10, 8), Size = new Size(310, 76) };
			comboBox1 = new ComboBox { Name = "comboBox1", Location = new Point(12, 42), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
			var lblStep = new Label { Text = UiLang.T("Step", "الخطوة", "Шаг"), Location = new Point(222, 20), AutoSize = true };
			stepBox = new TextBox { Name = "textBox2", Location = new Point(222, 42), Width = 70, Text = (savedStep >= 0 ? savedStep : AnalysisModel.GetPreferredPushOverDisplayStep()).ToString() };
			g.Controls.AddRange(new Control[] { comboBox1, lblStep, stepBox });
			// PushOver.LoadPattern is the 0-based pattern position the solver reads loads with.
			int p = PushOver.LoadPattern;
			string pattern = p >= 0 && p < Loads.Number ? LoadsStoreAccess.EnsureLoadPattern(p + 1).Name : "";
			comboBox1.Items.Add(string.IsNullOrEmpty(pattern) ? "PushOver" : "PushOver (" + pattern + ")");
			comboBox1.SelectedIndex = 0;
			return g;
		}

		/// <summary>
		/// The force component (AnyDiagram 1 axial to 6 torsion) in two columns of three, the last
		/// shown one checked, moment 3-3 the first time.
		/// </summary>
		protected GroupBox ComponentGroup(int y, int height, int top, int pitch)
		{
			var gComp = new GroupBox { Text = UiLang.T("Component", "المركبة", "Компонента"), Location = new Point(10, y), Size = new Size(310, height) };
			string[] names = {
				UiLang.T("Axial Force", "القوة المحورية", "Продольная сила"), UiLang.T("Shear 2-2", "القص 2-2", "Поперечная сила 2-2"),
				UiLang.T("Shear 3-3", "القص 3-3", "Поперечная сила 3-3"), UiLang.T("Moment 2-2", "العزم 2-2", "Момент 2-2"),
				UiLang.T("Moment 3-3", "العزم 3-3", "Момент 3-3"), UiLang.T("Torsion", "الفتل", "Кручение") };
			rbComp = new RadioButton[6];
			for (int k = 0; k < 6; k++)
			{
				rbComp[k] = new RadioButton { Text = names[k], Location = new Point(12 + (k / 3) * 150, top + (k % 3) * pitch), AutoSize = true };
				gComp.Controls.Add(rbComp[k]);
			}
			rbComp[Myglobals.AnyDiagram >= 1 && Myglobals.AnyDiagram <= 6 ? Myglobals.AnyDiagram - 1 : 4].Checked = true;
			return gComp;
		}

		/// <summary>The scale factor row (textBox1), 0 for the automatic scale.</summary>
		protected void AddScaleRow(int y)
		{
			var lblScale = new Label { Text = UiLang.T("Scale Factor (0 = auto)", "معامل التكبير (0 = تلقائي)", "Масштаб (0 = авто)"), Location = new Point(22, y + 4), AutoSize = true };
			scaleBox = new TextBox { Name = "textBox1", Location = new Point(232, y), Width = 70, Text = "0" };
			Controls.AddRange(new Control[] { lblScale, scaleBox });
		}

		/// <summary>Adds the controls and then OK (draws, and closes when drawn) and Close at buttonsY.</summary>
		protected void AddWithButtons(int buttonsY, params Control[] controls)
		{
			var ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), Location = new Point(130, buttonsY), Size = new Size(84, 28) };
			var close = new Button { Text = UiLang.T("Close", "إغلاق", "Закрыть"), Location = new Point(226, buttonsY), Size = new Size(84, 28) };
			ok.Click += (s, e) => { if (ApplyAndDraw()) Close(); };
			close.Click += (s, e) => Close();
			AcceptButton = ok;
			CancelButton = close;
			Controls.AddRange(controls);
			Controls.AddRange(new Control[] { ok, close });
		}

		/// <summary>Tells and returns true when there are no analysis results to draw.</summary>
		protected bool NoResults()
		{
			if (Myglobals.IfAnalysis == 1 && comboBox1.Items.Count > 0) return false;
			UiLang.MsgInfo("No analysis results. Run the analysis first.", "لا توجد نتائج تحليل. قم بتشغيل التحليل أولاً.", "Нет результатов расчёта. Сначала выполните расчёт.");
			return true;
		}

		/// <summary>The step typed, or min when it is not a whole number of at least min.</summary>
		protected int Step(int min)
		{
			int step;
			if (!int.TryParse(stepBox.Text, out step) || step < min) step = min;
			return step;
		}

		/// <summary>The scale typed (a comma taken as the decimal point), 0 when unreadable.</summary>
		protected double ScaleFactor()
		{
			double scale;
			double.TryParse(scaleBox.Text.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale);
			return scale;
		}
	}
}
