namespace MIBEZO
{
	/// <summary>
	/// Analyze > Pushover Deformed Shape: the pushover case, its saved step (0-based, textBox2)
	/// and the drawing scale. AnalysisModel finds the open form by name to keep textBox2 in line
	/// with the diagram arrows.
	/// </summary>
	public class PushOverDeformedShapeForm : ResultCaseForm
	{
		public PushOverDeformedShapeForm()
			: base("PushOverDeformedShapeForm", UiLang.T("Pushover Deformed Shape", "الشكل المتشوه للدفع التدريجي", "Деформированная схема Pushover"), 166)
		{
			Controls.Add(PushOverGroup(Myglobals.SelectedLoadPatternDPush));
			AddScaleRow(94);
			AddWithButtons(128);
		}

		/// <summary>
		/// Fills the displacements and hinge states of the chosen pushover step and draws them at
		/// the given scale, or at the automatic one when the scale is not positive.
		/// </summary>
		protected override bool ApplyAndDraw()
		{
			int step = Step(0);
			double scale = ScaleFactor();
			if (NoResults()) return false;
			// Loads the pushover results file on first use; a missing file is reported there.
			if (!AnalysisModel.FillPushOverWorkingBuffers(3, step)) return false;
			Myglobals.DrawDiagram = 3;
			AnalysisModel.GETDeformationScale();
			if (scale > 0) Myglobals.DeformationScale = scale;
			AnalysisModel.DrawDeformedShape();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
