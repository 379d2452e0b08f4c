namespace MIBEZO
{
	/// <summary>
	/// Analyze > Support Reactions: the case or combination whose restraint reactions are drawn.
	/// AnalysisModel finds the open form by name to keep its case and step in line with the
	/// diagram arrows (radioButton7, comboBox1, textBox1).
	/// </summary>
	public class ReactionsForm : ResultCaseForm
	{
		public ReactionsForm()
			: base("ReactionsForm", UiLang.T("Support Reactions", "ردود أفعال المساند", "Опорные реакции"), 150)
		{
			AddWithButtons(112, LoadCaseGroup("textBox1", Myglobals.PatternOrCompinationR, Myglobals.SelectedLoadPatternR, Myglobals.SelectedLoadPatternR1, Myglobals.SelectedLoadCompinationR));
		}

		/// <summary>Computes and draws the reactions of the chosen case (mode/step) or combination.</summary>
		protected override bool ApplyAndDraw()
		{
			if (NoResults()) return false;
			int step = SaveLoadCase(out Myglobals.PatternOrCompinationR, out Myglobals.SelectedLoadPatternR, out Myglobals.SelectedLoadPatternR1, out Myglobals.SelectedLoadCompinationR);
			AnalysisModel.CalculateReactions(step, 0);
			Myglobals.DrawDiagram = 2;
			AnalysisModel.DrawReactions();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
