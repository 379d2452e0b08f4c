using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
	/// <summary>
	/// Analyze > Frame Forces/Diagrams: the case or combination, the force component (AnyDiagram
	/// 1 axial to 6 torsion) and the members whose diagrams are drawn. AnalysisModel finds the
	/// open form by name to keep its case and step in line with the diagram arrows
	/// (radioButton7, comboBox1, textBox1).
	/// </summary>
	public class FramesDiagramChoiceForm : ResultCaseForm
	{
		CheckBox chkFrames, chkPiers, chkFill, chkValues;

		public FramesDiagramChoiceForm()
			: base("FramesDiagramChoiceForm", UiLang.T("Frame Forces/Diagrams", "قوى/مخططات الإطارات", "Усилия/эпюры в стержнях"), 330)
		{
			var g = LoadCaseGroup("textBox1", Myglobals.PatternOrCompination, Myglobals.SelectedLoadPattern, Myglobals.SelectedLoadPattern1, Myglobals.SelectedLoadCompination);
			var gComp = ComponentGroup(110, 110, 22, 27);
			chkFrames = new CheckBox { Text = UiLang.T("Frames", "الإطارات", "Стержни"), Location = new Point(22, 230), AutoSize = true, Checked = Myglobals.DiagramIncludeFrames != 0 || Myglobals.DiagramIncludePiers == 0 };
			chkPiers = new CheckBox { Text = UiLang.T("Piers/Walls", "الجدران", "Пилоны/стены"), Location = new Point(172, 230), AutoSize = true, Checked = Myglobals.DiagramIncludePiers != 0 };
			chkFill = new CheckBox { Text = UiLang.T("Fill Diagram", "تعبئة المخطط", "Заливка эпюры"), Location = new Point(22, 258), AutoSize = true, Checked = Myglobals.DiagramFill == 1 };
			chkValues = new CheckBox { Text = UiLang.T("Show Values", "إظهار القيم", "Значения"), Location = new Point(172, 258), AutoSize = true, Checked = Myglobals.DiagramValue == 1 };
			AddWithButtons(292, g, gComp, chkFrames, chkPiers, chkFill, chkValues);
		}

		/// <summary>
		/// Computes the member forces of the chosen case (mode/step) or combination, with the wall
		/// forces when piers are included, and draws the chosen component.
		/// </summary>
		protected override bool ApplyAndDraw()
		{
			if (NoResults()) return false;
			int step = SaveLoadCase(out Myglobals.PatternOrCompination, out Myglobals.SelectedLoadPattern, out Myglobals.SelectedLoadPattern1, out Myglobals.SelectedLoadCompination);
			Myglobals.DiagramIncludeFrames = chkFrames.Checked ? 1 : 0;
			Myglobals.DiagramIncludePiers = chkPiers.Checked ? 1 : 0;
			Myglobals.DiagramFill = chkFill.Checked ? 1 : 0;
			Myglobals.DiagramValue = chkValues.Checked ? 1 : 0;
			AnalysisModel.CalculateInternalForces(step, 0);
			if (chkPiers.Checked)
			{
				// The wall forces follow the same case or combination.
				Myglobals.PatternOrCompinationS = Myglobals.PatternOrCompination;
				Myglobals.SelectedLoadPatternS = Myglobals.SelectedLoadPattern;
				Myglobals.SelectedLoadPatternS1 = step;
				Myglobals.SelectedLoadCompinationS = Myglobals.SelectedLoadCompination;
				Myglobals.SelectedLoadCompinationSRES = 0;
				AnalysisModel.CalculateShellForces(step, 0);
			}
			Myglobals.DrawDiagram = 1;
			Myglobals.AnyDiagram = Array.FindIndex(rbComp, r => r.Checked) + 1;
			AnalysisModel.DrawInternalForces();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
