/*
 * Lets the user pick a load case or combination, a shell output kind (resultant forces, stresses
 * or strains), one component and contour display options, then asks AnalysisModel to compute and
 * draw shell contours. Build creates every control in the constructor. The Load handler then fills
 * the case and combination lists from the load store and restores the previous choices from the
 * shared static settings in Myglobals, with _loading set while it does so. ApplyAndDraw, run by OK
 * and Apply, writes the controls back into those same Myglobals fields and calls
 * CalculateShellForces. It draws only when that call returns a positive count.
 * UpdateCaseVisibility reads load case types to decide whether the mode row and the spec list are
 * shown.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Analysis;
using MIBEZO.Core.Model;

namespace MIBEZO
{
	// Shell /Forces–/Stresses: which wall/slab quantities to draw as contours.
	public class ShellForcesForm : Form
	{
		RadioButton rbCase, rbCombo;
		ComboBox cbCase, cbCombo, cbSpec;
		ComboBox cbCompType, cbFace, cbContourOn, cbTransparency;
		NumericUpDown nudMode;
		Label lblMode;
		RadioButton[] rbComp;   // force/moment/shear slots in display order
		RadioButton[] rbStress; // stress slots in ECS order
		RadioButton[] rbStrain; // strain slots in ECS order
		Panel panelForce, panelStress, panelStrain;
		CheckBox chkLines, chkFill, chkValues, chkAverage;
		TextBox txtMin, txtMax;
		Label lblUnit;
		Button btnOk, btnClose, btnApply;
		GroupBox gCase, gType, gComp, gAppearance, gValues;
		Label lblContourOpt, lblTransparency, lblRange, lblAverage;
		/// <summary>
		/// True while the Load handler restores saved settings; ApplyAndDraw returns false at once
		/// while it is set.
		/// </summary>
		bool _loading;

		/// <summary>
		/// FillRadios indexes this array by component numbers 0 to 13, so it must hold at least 14
		/// names.
		/// </summary>
		static readonly string[] CompLabels = ShellForceRecovery.ComponentNames;

		public ShellForcesForm()
		{
			Build();
			Load += ShellForcesForm_Load;
		}

		/// <summary>
		/// Stacks five group boxes from top to bottom with a running y. Each increment is the box
		/// height plus a gap, e.g. gCase is 80 high and y += 90 leaves 10 px before gType.
		/// </summary>
		void Build()
		{
			this.SuspendLayout();
			this.Text = "Shell Forces/Stresses";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(500, 590);
			this.Font = new Font("Segoe UI", 9f);
			// Language 1 mirrors the whole dialog right to left; any other value keeps left to
			// right.
			this.RightToLeft = Myglobals.TheLanguage == 1
				? RightToLeft.Yes : RightToLeft.No;

			int x = 12, w = 476, y = 10;

			gCase = new GroupBox { Text = "Load Case/Load Combination", Location = new Point(x, y), Size = new Size(w, 80) };
			rbCase   = new RadioButton { Text = "Case",  Location = new Point(14, 20), AutoSize = true, Checked = true };
			rbCombo  = new RadioButton { Text = "Combo", Location = new Point(150, 20), AutoSize = true };
			cbCase   = new ComboBox { Location = new Point(14, 46), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList };
			// cbCase and cbCombo share one position; UpdateCaseVisibility shows exactly one of
			// them, depending on rbCase.
			cbCombo  = new ComboBox { Location = new Point(14, 46), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
			// The index of these items (0 Absolute Max, 1 Max, 2 Min) is passed to
			// CalculateShellForces and saved in SelectedLoadCompinationSRES.
			cbSpec   = new ComboBox { Location = new Point(230, 46), Width = 110, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
			cbSpec.Items.AddRange(new object[] { "Absolute Max", "Max", "Min" });
			cbSpec.SelectedIndex = 0;
			lblMode = new Label { Text = "Mode", Location = new Point(350, 24), AutoSize = true, Visible = false };
			// The 1 to 999 range matches the clamp applied to SelectedLoadPatternS1 in the Load
			// handler.
			nudMode = new NumericUpDown { Location = new Point(350, 46), Width = 60, Minimum = 1, Maximum = 999, Value = 1, Visible = false };
			gCase.Controls.AddRange(new Control[] { rbCase, rbCombo, cbCase, cbCombo, cbSpec, lblMode, nudMode });

			// Only rbCase is hooked. Both radios sit in gCase, so checking rbCombo unchecks rbCase
			// and still raises this handler.
			rbCase.CheckedChanged += (s, e) => UpdateCaseVisibility();
			cbCase.SelectedIndexChanged += (s, e) => UpdateCaseVisibility();
			cbCombo.SelectedIndexChanged += (s, e) => UpdateCaseVisibility();

			y += 90;

			gType = new GroupBox { Text = "Component Type", Location = new Point(x, y), Size = new Size(w, 56) };
			cbCompType = new ComboBox { Location = new Point(14, 22), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
			cbCompType.Items.AddRange(new object[] { "Resultant Forces", "Shell Stresses", "Shell Strains" });
			cbCompType.SelectedIndex = 0;
			cbFace = new ComboBox { Location = new Point(210, 22), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
			cbFace.Items.AddRange(new object[] { "Top", "Bottom", "Visible Face" });
			cbFace.SelectedIndex = 0;
			cbCompType.SelectedIndexChanged += (s, e) => ShowComponentPage();
			gType.Controls.AddRange(new Control[] { cbCompType, cbFace });

			y += 64;

			gComp = new GroupBox { Text = "Component", Location = new Point(x, y), Size = new Size(w, 110) };
			// The three panels overlap at the same spot; ShowComponentPage makes only the one for
			// the chosen component type visible.
			panelForce  = new Panel { Location = new Point(6, 16), Size = new Size(w - 12, 90) };
			panelStress = new Panel { Location = new Point(6, 16), Size = new Size(w - 12, 90), Visible = false };
			panelStrain = new Panel { Location = new Point(6, 16), Size = new Size(w - 12, 90), Visible = false };

			// Slot index equals component number. colsF lays the 14 force components out in five
			// columns, with the last column holding only 12 and 13.
			rbComp = new RadioButton[14];
			var colsF = new[] {
				new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 },
				new[] { 9, 10, 11 }, new[] { 12, 13 }
			};
			FillRadios(panelForce, rbComp, colsF, CompLabels);

			rbStress = new RadioButton[9];
			rbStrain = new RadioButton[9];
			var colsS = new[] {
				new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 }
			};
			FillRadios(panelStress, rbStress, colsS, MIBEZO.Analysis.ShellForceKernel.StressNames);
			FillRadios(panelStrain, rbStrain, colsS, MIBEZO.Analysis.ShellForceKernel.StrainNames);

			// Checking these raises UpdateUnitLabel through the FillRadios handler, but lblUnit
			// does not exist yet, so that call returns early.
			rbComp[0].Checked = true;
			rbStress[0].Checked = true;
			rbStrain[0].Checked = true;
			gComp.Controls.AddRange(new Control[] { panelForce, panelStress, panelStrain });

			y += 118;

			gAppearance = new GroupBox { Text = "Contour Appearance", Location = new Point(x, y), Size = new Size(w, 130) };
			lblContourOpt = new Label { Text = "Contour Option", Location = new Point(14, 24), AutoSize = true };
			cbContourOn = new ComboBox { Location = new Point(190, 20), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
			cbContourOn.Items.AddRange(new object[] { "Display on Undeformed Shape", "Display on Deformed Shape" });
			cbContourOn.SelectedIndex = 0;
			chkLines  = new CheckBox { Text = "Show Lines",  Location = new Point(14, 50), AutoSize = true };
			chkFill   = new CheckBox { Text = "Show Fill",   Location = new Point(14, 74), AutoSize = true, Checked = true };
			chkValues = new CheckBox { Text = "Show Values", Location = new Point(14, 98), AutoSize = true };
			lblTransparency = new Label { Text = "Transparency", Location = new Point(190, 76), AutoSize = true };
			cbTransparency = new ComboBox { Location = new Point(300, 72), Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
			// Items run from 0.0 to 0.8 in steps of 0.1, so item index times 0.1 is the value. The
			// Load handler maps a saved value back with value × 10, and ApplyAndDraw parses the
			// item text.
			cbTransparency.Items.AddRange(new object[] { "0.0", "0.1", "0.2", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8" });
			cbTransparency.SelectedIndex = 0;
			gAppearance.Controls.AddRange(new Control[] { lblContourOpt, cbContourOn, chkLines, chkFill, chkValues, lblTransparency, cbTransparency });

			y += 138;

			// Contour values — Min/Max first, then Unit
			gValues = new GroupBox { Text = "Contour Values", Location = new Point(x, y), Size = new Size(w, 86) };
			lblRange  = new Label { Text = "Min/Max Range (0 = auto)", Location = new Point(14, 26), AutoSize = true };
			txtMin   = new TextBox { Location = new Point(200, 22), Width = 90, Text = "0" };
			txtMax   = new TextBox { Location = new Point(298, 22), Width = 90, Text = "0" };
			lblUnit   = new Label { Text = "kN/m", Location = new Point(396, 26), AutoSize = true };
			lblAverage = new Label { Text = "Contour Averaging at Nodes", Location = new Point(14, 56), AutoSize = true };
			chkAverage = new CheckBox { Text = "Average", Location = new Point(298, 54), AutoSize = true, Checked = true };
			// Both boxes share the keystroke filter; typed text is still parsed leniently by
			// ParseOrZero.
			txtMin.KeyPress += NumericKeyPress;
			txtMax.KeyPress += NumericKeyPress;
			gValues.Controls.AddRange(new Control[] { lblRange, txtMin, txtMax, lblUnit, lblAverage, chkAverage });
			// Run after the label texts exist, because the box positions depend on the measured
			// width of lblRange and lblUnit.
			LayoutContourValuesRow();

			y += 96;

			btnOk   = new Button { Text = "OK",     Location = new Point(110, y), Size = new Size(84, 28) };
			btnClose = new Button { Text = "Close",   Location = new Point(208, y), Size = new Size(84, 28) };
			btnApply   = new Button { Text = "Apply",   Location = new Point(306, y), Size = new Size(84, 28) };
			// OK closes the dialog only when ApplyAndDraw reports success; Apply draws but leaves
			// the dialog open.
			btnOk.Click     += (s, e) => { if (ApplyAndDraw()) Close(); };
			btnClose.Click  += (s, e) => Close();
			btnApply.Click    += (s, e) => ApplyAndDraw();
			// Enter triggers OK and Escape triggers Close.
			AcceptButton = btnOk;
			CancelButton = btnClose;

			this.Controls.AddRange(new Control[] { gCase, gType, gComp, gAppearance, gValues, btnOk, btnClose, btnApply });
			this.ResumeLayout();
		}

		/// <summary>
		/// Places each radio at column c and row r on a 92 by 26 px grid. For example, component 4
		/// in colsF (column 1, row 1) lands at (100, 30). The button is stored in slots by
		/// component number, not by grid position, and the number is also kept in Tag. The handler
		/// reacts only to the button becoming checked, so the paired uncheck in the same panel does
		/// not refresh the unit a second time.
		/// </summary>
		void FillRadios(Panel host, RadioButton[] slots, int[][] cols, string[] labels)
		{
			int colW = 92;
			for (int c = 0; c < cols.Length; c++)
				for (int r = 0; r < cols[c].Length; r++)
				{
					int comp = cols[c][r];
					var rb = new RadioButton
					{
						Text = labels[comp], Location = new Point(8 + c * colW, 4 + r * 26), AutoSize = true, Tag = comp
					};
					rb.CheckedChanged += (s, e) => { if (((RadioButton)s).Checked) UpdateUnitLabel(); };
					slots[comp] = rb;
					host.Controls.Add(rb);
				}
		}

		/// <summary>
		/// Kind 0 shows force components, 1 stresses, 2 strains. A missing selection counts as 0.
		/// The null checks let this run even if it is raised before all panels exist.
		/// </summary>
		void ShowComponentPage()
		{
			int kind = (cbCompType != null && cbCompType.SelectedIndex >= 0) ? cbCompType.SelectedIndex : 0;
			if (panelForce  != null) panelForce.Visible  = kind == 0;
			if (panelStress != null) panelStress.Visible = kind == 1;
			if (panelStrain != null) panelStrain.Visible = kind == 2;
			if (cbFace      != null) cbFace.Visible      = kind != 0; // face applies to stress/strain
			UpdateUnitLabel();
		}

		/// <summary>
		/// Accepts control keys and digits. A minus is accepted only at the caret start and only if
		/// none is present. '.' or ',' is accepted while the text holds no '.'. Every other key is
		/// swallowed.
		/// </summary>
		static void NumericKeyPress(object sender, KeyPressEventArgs e)
		{
			var tb = (TextBox)sender;
			if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar)) return;
			if (e.KeyChar == '-' && tb.SelectionStart == 0 && !tb.Text.Contains("-")) return;
			if ((e.KeyChar == '.' || e.KeyChar == ',') && tb.Text.IndexOf('.') < 0) return;
			e.Handled = true;
		}

		/// <summary>
		/// Language 1 and language 2 replace every caption and list item with Arabic and Russian
		/// text. Item positions stay the same, so saved selected indices keep their meaning.
		/// </summary>
		void ApplyLanguage()
		{
			if (Myglobals.TheLanguage == 1)
			{
				Text = "قوى/إجهادات القشريات";
				gCase.Text = "حالة تحميل/تركيب تحميل"; rbCase.Text = "حالة"; rbCombo.Text = "تركيب";
				lblMode.Text = "النمط/الخطوة";
				gType.Text = "نوع المركبة";
				cbCompType.Items[0] = "القوى الناتجة"; cbCompType.Items[1] = "إجهادات القشرة"; cbCompType.Items[2] = "انفعالات القشرة";
				cbFace.Items[0] = "الوجه العلوي"; cbFace.Items[1] = "الوجه السفلي"; cbFace.Items[2] = "الوجه الظاهر";
				gComp.Text = "المركبة";
				gAppearance.Text = "مظهر الكونتور";
				lblContourOpt.Text = "خيار الكونتور";
				cbContourOn.Items[0] = "عرض على الشكل غير المتشوه"; cbContourOn.Items[1] = "عرض على الشكل المتشوه";
				chkLines.Text = "إظهار خطوط الميش"; chkFill.Text = "إظهار التعبئة"; chkValues.Text = "إظهار القيم";
				lblTransparency.Text = "الشفافية";
				gValues.Text = "قيم الكونتور"; lblRange.Text = "المجال أصغري/أعظمي (0 = تلقائي)";
				lblAverage.Text = "تنعيم القيم عند العقد"; chkAverage.Text = "متوسط";
				btnOk.Text = "موافق"; btnClose.Text = "إغلاق"; btnApply.Text = "تطبيق";
			}
			else if (Myglobals.TheLanguage == 2)
			{
				Text = "Усилия/напряжения оболочек";
				gCase.Text = "Загружение/Комбинация"; rbCase.Text = "Загружение"; rbCombo.Text = "Комбинация";
				lblMode.Text = "Форма/Шаг";
				gType.Text = "Тип компоненты";
				cbCompType.Items[0] = "Равнодействующие"; cbCompType.Items[1] = "Напряжения оболочки"; cbCompType.Items[2] = "Деформации оболочки";
				cbFace.Items[0] = "Верх"; cbFace.Items[1] = "Низ"; cbFace.Items[2] = "Видимая грань";
				gComp.Text = "Компонента";
				gAppearance.Text = "Вид изополей";
				lblContourOpt.Text = "Показать на";
				cbContourOn.Items[0] = "Недеформированной схеме"; cbContourOn.Items[1] = "Деформированной схеме";
				chkLines.Text = "Линии сетки"; chkFill.Text = "Заливка"; chkValues.Text = "Значения";
				lblTransparency.Text = "Прозрачность";
				gValues.Text = "Диапазон"; lblRange.Text = "Мин/Макс (0 = авто)";
				lblAverage.Text = "Осреднение в узлах"; chkAverage.Text = "Осреднять";
				btnOk.Text = "ОК"; btnClose.Text = "Закрыть"; btnApply.Text = "Применить";
			}
			else
			{
				// Any other language value keeps the English captions from Build and only resets
				// the range label text.
				lblRange.Text = "Min/Max Range (0 = auto)";
			}
			// Captions change width after translation, so the Min, Max and unit positions are
			// recomputed.
			LayoutContourValuesRow();
		}

		/// <summary>Places Min/Max and Unit on one row after the range label.</summary>
		void LayoutContourValuesRow()
		{
			if (lblRange == null || txtMin == null || txtMax == null || lblUnit == null || chkAverage == null)
				return;
			// Takes the wider of the label's preferred width and its measured text width, so the
			// Min box never overlaps the label.
			int rangeRight = lblRange.Left + Math.Max(lblRange.PreferredWidth,
				TextRenderer.MeasureText(lblRange.Text, Font).Width);
			int minLeft = rangeRight + 8;
			int unitWidth = Math.Max(40, Math.Max(lblUnit.PreferredWidth,
				TextRenderer.MeasureText(lblUnit.Text ?? string.Empty, Font).Width));
			// Falls back to the outer width minus 4 when the client area is not measured yet.
			int innerW = gValues.ClientSize.Width > 0 ? gValues.ClientSize.Width : gValues.Width - 4;
			int innerRight = innerW - 10;
			// Space left for two boxes and their gap. Example: label ending at 200 gives minLeft
			// 208; innerW 470 gives innerRight 460; unit width 40 gives avail = 460 − 208 − 8 − 40
			// = 204, enough for two 90 px boxes.
			int avail = innerRight - minLeft - 8 - unitWidth;
			int boxW = 90;
			// If space is short, the boxes shrink to half the room each, never below 56 px. For
			// example, avail 150 gives boxW = (150 − 8) / 2 = 71.
			if (avail < 90 + 90 + 8)
				boxW = Math.Max(56, (avail - 8) / 2);
			txtMin.Width = boxW;
			txtMax.Width = boxW;
			txtMin.Left = minLeft;
			txtMax.Left = minLeft + boxW + 8;
			lblUnit.Left = txtMax.Left + boxW + 8;
			// Average stays under the maximum box.
			chkAverage.Left = txtMax.Left;
		}

		/// <summary>
		/// Stored cases and combinations are numbered from 1, while list indices start at 0. Saved
		/// indices are clamped into the list range, so a stale setting selects the last entry
		/// instead of failing.
		/// </summary>
		void ShellForcesForm_Load(object sender, EventArgs e)
		{
			_loading = true;
			ApplyLanguage();
			cbCase.Items.Clear();
			for (int i = 1; i <= LoadsCase.Number; i++)
				cbCase.Items.Add(LoadsStoreAccess.EnsureLoadCase(i).Name);
			// Setting SelectedIndex here already raises UpdateCaseVisibility through the handler
			// hooked in Build.
			if (cbCase.Items.Count > 0) cbCase.SelectedIndex = Math.Max(0, Math.Min(Myglobals.SelectedLoadPatternS, cbCase.Items.Count - 1));
			cbCombo.Items.Clear();
			for (int i = 1; i <= LoadsCombination.Number; i++)
				cbCombo.Items.Add(LoadsStoreAccess.EnsureLoadCombination(i).Name);
			if (cbCombo.Items.Count > 0) cbCombo.SelectedIndex = Math.Max(0, Math.Min(Myglobals.SelectedLoadCompinationS, cbCombo.Items.Count - 1));
			// With no combinations the Combo radio is disabled, and a saved combination choice (2)
			// falls back to Case.
			rbCombo.Enabled = cbCombo.Items.Count > 0;
			if (Myglobals.PatternOrCompinationS == 2 && rbCombo.Enabled) rbCombo.Checked = true; else rbCase.Checked = true;
			cbSpec.SelectedIndex = Math.Max(0, Math.Min(Myglobals.SelectedLoadCompinationSRES, 2));
			nudMode.Value = Math.Max(1, Math.Min(999, Myglobals.SelectedLoadPatternS1));

			int kind = Math.Max(0, Math.Min(Myglobals.ShellForceOutputKind, 2));
			cbCompType.SelectedIndex = kind;
			cbFace.SelectedIndex = Math.Max(0, Math.Min(Myglobals.ShellForceFace, 2));
			// Picks the slot array for the restored kind and clamps the saved component to its
			// length. For example, a saved 12 with kind 1 becomes 8, the last stress slot.
			var slots = kind == 1 ? rbStress : kind == 2 ? rbStrain : rbComp;
			int comp = Math.Max(0, Math.Min(Myglobals.ShellForceComponent, slots.Length - 1));
			slots[comp].Checked = true;
			ShowComponentPage();

			cbContourOn.SelectedIndex = Myglobals.ShellForceOnDeformed ? 1 : 0;
			chkLines.Checked  = Myglobals.ShellForceShowLines;
			chkFill.Checked   = Myglobals.ShellForceShowFill;
			chkValues.Checked = Myglobals.ShellForceShowValues;
			chkAverage.Checked = Myglobals.ShellForceAverage;
			// Clamps transparency to 0 to 0.8 and scales it to an item index, e.g. 0.3 gives 3 and
			// selects "0.3".
			int tIdx = (int)Math.Round(Math.Max(0.0, Math.Min(0.8, Myglobals.ShellForceTransparency)) * 10);
			cbTransparency.SelectedIndex = Math.Max(0, Math.Min(cbTransparency.Items.Count - 1, tIdx));
			// Written with the invariant culture so the decimal point is '.', which ParseOrZero
			// reads back.
			txtMin.Text = Myglobals.ShellForceMin.ToString(CultureInfo.InvariantCulture);
			txtMax.Text = Myglobals.ShellForceMax.ToString(CultureInfo.InvariantCulture);

			_loading = false;
			// Refreshed after _loading is cleared so the case rows and the unit match the restored
			// state.
			UpdateCaseVisibility();
			UpdateUnitLabel();
		}

		/// <summary>
		/// Shows the case or the combination list. The mode row appears when the chosen case has
		/// Type 1, or Type 0 with its AnyLoadPattern naming a pattern whose Type is "Seismic". The
		/// spec list appears when any row of the chosen combination names a case of Type 2. Store
		/// indices are SelectedIndex + 1. Any exception leaves both rows hidden.
		/// </summary>
		void UpdateCaseVisibility()
		{
			bool useCase = rbCase.Checked;
			cbCase.Visible  = useCase;
			cbCombo.Visible = !useCase;

			// Resolve the structural case (directly or via a combination) to show the
			// seismic mode-selection row only when it is relevant.
			bool seismic = false;
			bool comboSpec = false;
			try
			{
				if (useCase && cbCase.SelectedIndex >= 0)
				{
					var lc = LoadsStoreAccess.EnsureLoadCase(cbCase.SelectedIndex + 1);
					if (lc.Type == 1) seismic = true;
					if (lc.Type == 0)
						for (int lp = 1; lp <= Loads.Number; lp++)
						{
							var pat = LoadsStoreAccess.EnsureLoadPattern(lp);
							if (lc.AnyLoadPattern == pat.Name && pat.Type == "Seismic") { seismic = true; break; }
						}
				}
				else if (!useCase && cbCombo.SelectedIndex >= 0)
				{
					var lcombo = LoadsStoreAccess.EnsureLoadCombination(cbCombo.SelectedIndex + 1);
					// The inner break leaves only the case scan; the !comboSpec test then ends the
					// row loop.
					for (int k = 1; k <= lcombo.NumberRow && !comboSpec; k++)
						for (int s = 1; s <= LoadsCase.Number; s++)
						{
							var cs = LoadsStoreAccess.EnsureLoadCase(s);
							if (cs.Name == lcombo.LoadName[k] && cs.Type == 2) { comboSpec = true; break; }
						}
				}
			}
			catch { }

			lblMode.Visible = seismic;
			nudMode.Visible = seismic;
			cbSpec.Visible  = comboSpec;
		}

		/// <summary>
		/// Returns the chosen output kind, or 0 when there is no list or selection.
		/// </summary>
		int SelectedKind() =>
			(cbCompType != null && cbCompType.SelectedIndex >= 0) ? cbCompType.SelectedIndex : 0;

		/// <summary>
		/// Returns the index of the checked radio in the active kind's array. That index is the
		/// component number, because FillRadios stores each button at its component number. Returns
		/// 0 when none is checked.
		/// </summary>
		int SelectedComponent()
		{
			var slots = SelectedKind() == 1 ? rbStress
			          : SelectedKind() == 2 ? rbStrain : rbComp;
			if (slots == null) return 0;
			for (int i = 0; i < slots.Length; i++)
				if (slots[i] != null && slots[i].Checked) return i;
			return 0;
		}

		void UpdateUnitLabel()
		{
			if (lblUnit == null || rbComp == null) return;
			// The unit text depends on both kind and component, so this runs after either changes.
			lblUnit.Text = ShellForceRecovery.UnitLabel(SelectedKind(), SelectedComponent());
		}

		/// <summary>
		/// Turns ',' into '.' and parses with the invariant culture. Empty or unparsable text
		/// yields 0, which the range fields treat as auto, e.g. "1,5" gives 1.5 and "abc" gives 0.
		/// </summary>
		static double ParseOrZero(string s)
		{
			s = (s ?? "").Trim().Replace(',', '.');
			double v;
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
		}

		// Returns false when there was nothing to display (e.g. no recovered wall/slab
		// results), so an OK press in that case keeps the dialog open for a different
		// case/combination instead of closing silently on an empty result.
		bool ApplyAndDraw()
		{
			if (_loading) return false;
			// Needs IfAnalysis equal to 1 and at least one load case; otherwise the user is told
			// to run the analysis and nothing is stored.
			if (Myglobals.IfAnalysis != 1 || cbCase.Items.Count == 0)
			{
				MessageBox.Show(this, Myglobals.TheLanguage == 1
					? "لا توجد نتائج تحليل. قم بتشغيل التحليل أولاً."
					: "No analysis results. Run the analysis first.",
					Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}

			// 1 marks a case and 2 a combination; the same codes are read back in the Load
			// handler. List indices are stored 0 based, clamped to 0 when nothing is selected.
			Myglobals.PatternOrCompinationS = rbCase.Checked ? 1 : 2;
			Myglobals.SelectedLoadPatternS  = Math.Max(0, cbCase.SelectedIndex);
			Myglobals.SelectedLoadCompinationS = Math.Max(0, cbCombo.SelectedIndex);
			Myglobals.SelectedLoadCompinationSRES = Math.Max(0, cbSpec.SelectedIndex);
			Myglobals.SelectedLoadPatternS1 = (int)nudMode.Value;
			Myglobals.ShellForceOutputKind  = SelectedKind();
			Myglobals.ShellForceFace        = cbFace.SelectedIndex < 0 ? 0 : cbFace.SelectedIndex;
			Myglobals.ShellForceComponent   = SelectedComponent();
			Myglobals.ShellForceOnDeformed  = cbContourOn.SelectedIndex == 1;
			Myglobals.ShellForceShowLines   = chkLines.Checked;
			Myglobals.ShellForceShowFill    = chkFill.Checked;
			Myglobals.ShellForceShowValues  = chkValues.Checked;
			Myglobals.ShellForceAverage     = chkAverage.Checked;
			// Parses the selected item text, e.g. "0.4" becomes 0.4.
			Myglobals.ShellForceTransparency = ParseOrZero(cbTransparency.Text);
			Myglobals.ShellForceMin         = ParseOrZero(txtMin.Text);
			Myglobals.ShellForceMax         = ParseOrZero(txtMax.Text);

			int n;
			try
			{
				// The mode number and the spec index are passed straight through. The return value
				// counts shell results; an exception is shown as a warning and nothing is drawn.
				n = AnalysisModel.CalculateShellForces((int)nudMode.Value, cbSpec.SelectedIndex);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// A zero or negative count shows a notice and returns false, so OK keeps the dialog
			// open.
			if (n <= 0)
			{
				MessageBox.Show(this, Myglobals.TheLanguage == 1
					? "لا توجد جدران أو بلاطات محللة في النموذج لعرض قواها الداخلية."
					: "No analysed wall/slab shell elements were found to display.",
					Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}

			// Contours on the deformed shape need a positive scale.
			if (Myglobals.ShellForceOnDeformed && Myglobals.DeformationScale <= 0.0)
				Myglobals.DeformationScale = 1.0;

			// Runs only after all settings are stored and the calculation has produced results.
			AnalysisModel.DrawShellForces();
			return true;
		}
	}
}
