namespace MIBEZO
{
	/// <summary>
	/// Analyze > Deformed Shape: the case or combination whose displaced shape is drawn, and the
	/// drawing scale. AnalysisModel finds the open form by name to keep its case and step in
	/// line with the diagram arrows (radioButton7, comboBox1, textBox2).
	/// </summary>
	public class ShowDeformedShapeForm : ResultCaseForm
	{
		public ShowDeformedShapeForm()
			: base("ShowDeformedShapeForm", UiLang.T("Deformed Shape", "الشكل المتشوه", "Деформированная схема"), 186)
		{
			Controls.Add(LoadCaseGroup("textBox2", Myglobals.PatternOrCompinationD, Myglobals.SelectedLoadPatternD, Myglobals.SelectedLoadPatternD1, Myglobals.SelectedLoadCompinationD));
			AddScaleRow(114);
			AddWithButtons(148);
		}

		/// <summary>
		/// Computes the displacements of the chosen case (mode/step) or combination and draws them
		/// at the given scale, or at the automatic one when the scale is not positive.
		/// </summary>
		protected override bool ApplyAndDraw()
		{
			if (NoResults()) return false;
			double scale = ScaleFactor();
			int step = SaveLoadCase(out Myglobals.PatternOrCompinationD, out Myglobals.SelectedLoadPatternD, out Myglobals.SelectedLoadPatternD1, out Myglobals.SelectedLoadCompinationD);
			AnalysisModel.CalculateDeformedShape(step, 0);
			AnalysisModel.GETDeformationScale();
			if (scale > 0) Myglobals.DeformationScale = scale;
			AnalysisModel.DrawDeformedShape();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
