/*
 * Checks that two drawing paths work when no File > New or Open has run. In the first, the flanged
 * wall design dialog must reinforce a wall laid out in the section designer. In the second, both
 * column windows must paint bars on their Reinforcement details page. The tests rely on helpers
 * imported statically (OpenDesigner, Tool, Drag, AnswerDialog, Menu, Find) and on global model
 * state in Myglobals and Frame. That is why the column test resets ColumnsGroupDesigner after its
 * window is disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.BeamColumnDesignerTests;
using static MIBEZO.Tests.SectionDesignerTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    public class FreshStartColumnDrawingTests
    {
        [Fact]
        public void FlangedWallDesignLaysItsBarsOnAFreshStart()
        {
            // The program just started: no File > New or Open has run.
            using (var window = new MainWindowFixture())
            {
                // The body runs through window.Do and hands back a value, so each body ends with
                // return 0.
                window.Do(() =>
                {
                    SectionDrawForm designer = OpenDesigner(window.Main);
                    Tool(designer, "sectionTool2");
                    Drag(designer, 0, 0, 0, 0);
                    Tool(designer, "sectionTool0");
                    Drag(designer, 0, 0, 0, 0);

                    // OK is answered once the form is shown and loaded; on a fresh start it used to
                    // throw before it laid the bars and closed the form.
                    int wall = window.Main.SelectedFlangedWallShape, bars = Myglobals.BarsNumber;
                    // The wall index and the global bar count are captured before the dialog runs,
                    // so the asserts can check that very shape and count only the bars the dialog
                    // adds.
                    AnswerDialog<SectionBarsFPropertyForm2D>(() => Menu(window.Main, "Design", "Flanged Wall Design..."), form =>
                    {
                        ((ComboBox)form.Controls.Find("comboBox1", true).Single()).SelectedIndex = 1;
                        ((Button)form.Controls.Find("button1", true).Single()).PerformClick();
                    }, true);
                    // Stem and both flanges, each a closed tie with its four corner bars.
                    Assert.Equal(1, window.Main.FlangedWallShapeG[wall].HasReinforcment);
                    // Worked number: three closed ties with four corner bars each give 3 × 4 = 12
                    // new bars in the global count.
                    Assert.Equal(bars + 12, Myglobals.BarsNumber);
                    return 0;
                });
            }
        }

        /// <summary>Green pixels (the bars and ties) the Reinforcement details page of the form shows on screen.</summary>
        static int DrawnBarPixels(ColumnDesignerForm form)
        {
            TabControl tabs = (TabControl)form.Controls.Find("tabControl1", true).Single();
            TabPage page = (TabPage)form.Controls.Find("tabPage2", true).Single();
            // The page is selected, repainted and the message queue pumped so its drawing has
            // reached the screen before the capture.
            tabs.SelectedTab = page;
            page.Refresh();
            Application.DoEvents();
            // The client area is taken in screen coordinates because CopyFromScreen reads the
            // desktop, not the control, so whatever is on screen over the page is counted too.
            Rectangle shown = page.RectangleToScreen(page.ClientRectangle);
            using (var screen = new Bitmap(shown.Width, shown.Height))
            {
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(shown.Location, Point.Empty, shown.Size);
                int green = 0;
                for (int x = 0; x < screen.Width; x++)
                    for (int y = 0; y < screen.Height; y++)
                    {
                        Color c = screen.GetPixel(x, y);
                        // A pixel counts only if green beats both red and blue by more than 60.
                        // For example (0,128,0) counts, while (100,150,100) has a margin of 50 and
                        // does not.
                        if (c.G > c.R + 60 && c.G > c.B + 60) green++;
                    }
                return green;
            }
        }

        [Fact]
        public void ColumnReinforcementPageDrawsTheDesignedBarsInTheDesignerAndTheDetailingView()
        {
            using (var window = AnalysedPortal())
            {
                window.Do(() =>
                {
                    Menu(window.Main, "Design", "Column Designer");
                    ColumnDesignerForm designer = Find<ColumnDesignerForm>(window.Main);
                    ((RadioButton)designer.Controls.Find("radioButton7", true).Single()).Checked = true;
                    ((Button)designer.Controls.Find("button2", true).Single()).PerformClick();
                    // Requiring over 500 green pixels means the bars and ties are really drawn,
                    // not just a few stray green points.
                    Assert.True(DrawnBarPixels(designer) > 500);

                    // Frame 1 is marked selected both in Frame.SelectedforProp and through the
                    // bridge before the detailing command runs.
                    Frame.SelectedforProp = 1;
                    StructuralModelAnalysisBridge.SetFrameSelected(1, 1);
                    Menu(window.Main, "Design", "Column Reinforcement Detailing");
                    // The detailing command opens a second ColumnDesignerForm. Single picks the
                    // one that is not the designer and throws unless there is exactly one such
                    // form.
                    ColumnDesignerForm detailing = FindAll<ColumnDesignerForm>(window.Main).Single(f => f != designer);
                    Assert.True(DrawnBarPixels(detailing) > 500);
                    return 0;
                });
            }
            // ColumnsGroupDesigner is global, so it is put back to 0 after the window closes to
            // keep it from reaching later tests.
            Myglobals.ColumnsGroupDesigner = 0;
        }
    }
}
