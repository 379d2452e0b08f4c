using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
	/// <summary>
	/// Analyze > Support Reactions: the case or combination whose restraint reactions are drawn.
	/// AnalysisModel finds the open form by name to keep its case and step in line with the
	/// diagram arrows (radioButton7, comboBox1, textBox1). The components ticked (Fx to Mz) are
	/// written at each support (Myglobals.ShowFxReaction to ShowMzReaction).
	/// </summary>
	public class ReactionsForm : ResultCaseForm
	{
		readonly CheckBox[] components = new CheckBox[6];

		public ReactionsForm()
			: base("ReactionsForm", UiLang.T("Support Reactions", "ردود أفعال المساند", "Опорные реакции"), 224)
		{
			var g = new GroupBox { Text = UiLang.T("Show Values", "إظهار القيم", "Показать значения"), Location = new Point(10, 108), Size = new Size(310, 72) };
			string[] names = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };
			int[] shown = { Myglobals.ShowFxReaction, Myglobals.ShowFyReaction, Myglobals.ShowFzReaction, Myglobals.ShowMxReaction, Myglobals.ShowMyReaction, Myglobals.ShowMzReaction };
			for (int k = 0; k < 6; k++)
			{
				components[k] = new CheckBox { Name = "checkBox" + names[k], Text = names[k], Location = new Point(12 + (k % 3) * 100, 20 + (k / 3) * 24), AutoSize = true, Checked = shown[k] == 1 };
				g.Controls.Add(components[k]);
			}
			AddWithButtons(186, LoadCaseGroup("textBox1", Myglobals.PatternOrCompinationR, Myglobals.SelectedLoadPatternR, Myglobals.SelectedLoadPatternR1, Myglobals.SelectedLoadCompinationR), g);
		}

		/// <summary>Computes and draws the reactions of the chosen case (mode/step) or combination.</summary>
		protected override bool ApplyAndDraw()
		{
			if (NoResults()) return false;
			int step = SaveLoadCase(out Myglobals.PatternOrCompinationR, out Myglobals.SelectedLoadPatternR, out Myglobals.SelectedLoadPatternR1, out Myglobals.SelectedLoadCompinationR);
			Myglobals.ShowFxReaction = components[0].Checked ? 1 : 0;
			Myglobals.ShowFyReaction = components[1].Checked ? 1 : 0;
			Myglobals.ShowFzReaction = components[2].Checked ? 1 : 0;
			Myglobals.ShowMxReaction = components[3].Checked ? 1 : 0;
			Myglobals.ShowMyReaction = components[4].Checked ? 1 : 0;
			Myglobals.ShowMzReaction = components[5].Checked ? 1 : 0;
			AnalysisModel.CalculateReactions(step, 0);
			Myglobals.DrawDiagram = 2;
			AnalysisModel.DrawReactions();
			AnalysisModel.SetMainFormDiagramNavButtonsVisible(true);
			return true;
		}
	}
}
