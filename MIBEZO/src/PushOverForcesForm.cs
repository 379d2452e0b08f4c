using System;

namespace MIBEZO
{
	/// <summary>
	/// Analyze > Pushover Forces: the pushover case, its saved step (0-based, textBox2) and the
	/// force component (AnyDiagram 1 axial to 6 torsion) drawn for that step. AnalysisModel finds
	/// the open form by name to keep textBox2 in line with the diagram arrows.
	/// </summary>
	public class PushOverForcesForm : ResultCaseForm
	{
		public PushOverForcesForm()
			: base("PushOverForcesForm", UiLang.T("Pushover Forces", "قوى الدفع التدريجي", "Усилия Pushover"), 234)
		{
			AddWithButtons(198, PushOverGroup(Myglobals.SelectedLoadPatternPush), ComponentGroup(90, 100, 20, 25));
		}

		/// <summary>
		/// Fills the frame forces of the chosen pushover step and draws the chosen component; the
		/// diagram arrows then page through the steps.
		/// </summary>
		protected override bool ApplyAndDraw()
		{
			int step = Step(0);
			if (NoResults()) return false;
			// Loads the pushover results file on first use; a missing file is reported there.
			if (!AnalysisModel.FillPushOverWorkingBuffers(1, step)) return false;
			Myglobals.DrawDiagram = 1;
			Myglobals.AnyDiagram = Array.FindIndex(rbComp, r => r.Checked) + 1;
			AnalysisModel.DrawInternalForces();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
