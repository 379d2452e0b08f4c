using System;
using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ColumnDesignerForm
    {
        private ToolStripButton _toolStoryBars;

        /// <summary>
        /// Options of the story-by-story design (ForColumnDesigner.kokiUptoDown from the top story
        /// down, kokiDowntoUp from the bottom up; the designer's story 1 is the top one), edited in
        /// a property-grid prompt.
        /// </summary>
        public sealed class StoryBarsOptions
        {
            public bool TopToBottom { get; set; }
            /// <summary>Smallest and largest bar diameter tried (mm).</summary>
            public int SmallestBar { get; set; }
            public int LargestBar { get; set; }
            /// <summary>Each story keeps the bar diameter (and count) of the story it follows.</summary>
            public bool SameDiameter { get; set; }
            public bool SameNumber { get; set; }
        }

        private StoryBarsOptions _storyBars = new StoryBarsOptions { TopToBottom = true, SmallestBar = 12, LargestBar = 25, SameDiameter = true, SameNumber = true };

        /// <summary>
        /// Designs the column's stories one after the other, each from the story before it, for
        /// the chosen load (every design combination at once when a combination is chosen); the
        /// sections stay as they are.
        /// </summary>
        public void CarryBarsThroughStories()
        {
            if (selectedAamood == 0) return;
            using (SectionPropertyGridForm form = new SectionPropertyGridForm(UiLang.T("Bars through the stories", "التسليح عبر الطوابق", "Армирование по этажам"), _storyBars))
                if (form.ShowDialog(this) != DialogResult.OK) return;
            try { CalculateLoads(); }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "AMS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ForColumnDesigner calc = new ForColumnDesigner(this)
            {
                selectedAamood = selectedAamood,
                SelectedLoadPattern = SelectedLoadPattern,
                SelectedLoadCompination = SelectedLoadCompination,
                PatternOrCompination = PatternOrCompination,
                AxialForce = AxialForce, AxialForceUP = AxialForceUP, AxialForceDN = AxialForceDN,
                M3UP = M3UP, M3DN = M3DN, M2UP = M2UP, M2DN = M2DN,
                SpanLength = SpanLength, SpanSec = SpanSec, WidthSec = WidthSec, HeightSec = HeightSec,
                startD = _storyBars.SmallestBar, startD0 = _storyBars.SmallestBar, endD = _storyBars.LargestBar,
                Achievediameter = _storyBars.SameDiameter ? 1 : 0, Achievenumber = _storyBars.SameNumber ? 1 : 0,
                Fromsection = 1, radioButtonChec = 6
            };
            calc.CaptureDesignEnvelope();
            calc.LoadReinforcement();
            if (_storyBars.TopToBottom) calc.kokiUptoDown();
            else calc.kokiDowntoUp();
            ApplyReinforcementCalculationResults(calc);
            calc.CalculateAsawerandBars(selectedAamood, 1);
            try { CaptureLastDesignLoadSnapshot(); } catch { }
            TheFileIsChanged = 1;
            try { PersistColumnReinforcement(); } catch { }
            PushUndoSnapshot();
            FillInTable();
            GetAllAmountsAll();
            try { DrawDiagram(); } catch { }
        }
    }
}
