/*
 * Builds a project with two stories carrying plan graphics, then checks that each story shows only
 * its own graphics after Story Up and Story Down, after Set Plan View, and after a project write
 * and open. Shown joins the active plan tab's title with the three live counts written as digits,
 * so "110" means one line, one text and no circle. The Story1 and Story2 constants are those
 * expected strings. TwoStoriesWithGraphics draws everything through menus and the plan-click
 * helpers of PlanMouseTests, and leaves Story2 as the current story.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using Xunit;
using static MIBEZO.Tests.PlanMouseTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Graphics drawn on a story stay with it through story switches.</summary>
    public class StoryGraphicsTests
    {
        /// <summary>The plan tab's title and the live plan graphics counts (lines, texts, circles).</summary>
        static string Shown()
        {
            // Each count is an int appended to a string, so the counts come out as adjacent
            // digits, not as a sum.
            return DocumentViewService.GetActivePlanViewport().Session.Title + " " +
                   Myglobals.LineObjectNumber + Myglobals.TextObjectNumber + Myglobals.CircleObjectNumber;
        }

        /// <summary>View > Set Plan View..., the named story, Apply.</summary>
        static void SetPlanView(MainForm main, string story)
        {
            AnswerDialog<SelectPlanForm>(() => Menu(main, "View", "Set Plan View..."), f =>
            {
                ListBox list = f.Controls.OfType<ListBox>().Single();
                // The story is chosen by its shown name in the list.
                list.SelectedItem = story;
                f.Controls.OfType<Button>().Single(b => b.Text == "Apply").PerformClick();
            }, false);
        }

        /// <summary>A line and a text on Story1 (3 m), a circle on Story2 (3.5 m above).</summary>
        static MainForm TwoStoriesWithGraphics()
        {
            var main = NewProject();
            // Story1 is 3.0 m high; Story Up then moves the plan view onto it before anything is
            // drawn.
            MenuDialog<StoryDefinition>(main, d => { d.Name = "Story1"; d.Height = 3.0; }, true, "Define", "Add Story...");
            Menu(main, "View", "Story Up");
            Menu(main, "Draw", "Graphics", "Line");
            Clicks(main, 0, 0, 2, 0);
            // The picture box receives the text editor that the first text click opens.
            var host = new PictureBox();
            Menu(main, "Draw", "Graphics", "Text");
            PlanClick(main, 1, 1, MouseButtons.Left, host);
            // The text goes into the first text box of the editor's panel, and a second click at
            // the same point ends the entry.
            host.Controls.OfType<Panel>().Single().Controls.OfType<TextBox>().First().Text = "A";
            PlanClick(main, 1, 1, MouseButtons.Left, host);
            Menu(main, "Select", "Select Tool");
            // Story2 is 3.5 m high, so its level is 3 + 3.5 = 6.5 m, as its title shows.
            MenuDialog<StoryDefinition>(main, d => { d.Name = "Story2"; d.Height = 3.5; }, true, "Define", "Add Story...");
            Menu(main, "View", "Story Up");
            Menu(main, "Draw", "Graphics", "Circle");
            Clicks(main, 5, 5, 6, 5);
            Menu(main, "Select", "Select Tool");
            return main;
        }

        const string Story1 = "Plan View - Story1 - Z= 3 (m) 110", Story2 = "Plan View - Story2 - Z= 6.5 (m) 001";

        [Fact]
        public void EachStoryKeepsItsGraphicsThroughStoryUpDownAndSetPlanView()
        {
            using (var main = TwoStoriesWithGraphics())
            {
                Assert.Equal(Story2, Shown());
                // Going down and up twice checks that a switch leaves nothing behind for the next
                // one.
                for (int i = 0; i < 2; i++)
                {
                    Menu(main, "View", "Story Down");
                    Assert.Equal(Story1, Shown());
                    Menu(main, "View", "Story Up");
                    Assert.Equal(Story2, Shown());
                }
                Menu(main, "View", "Story Down");
                SetPlanView(main, "Story2");
                Assert.Equal(Story2, Shown());
                SetPlanView(main, "Story1");
                Assert.Equal(Story1, Shown());
                // The line from (0, 0) to (2, 0) lies on Story1's level.
                Assert.Equal(new[] { 0.0, 2.0, 3.0 }, new[] { main.LineObject[1].X1Real, main.LineObject[1].X2Real, main.LineObject[1].Z1Real });
            }
        }

        [Fact]
        public void AStoryWhoseGraphicsWereDeletedSwitchesToTheChosenStory()
        {
            using (var main = TwoStoriesWithGraphics())
            {
                Menu(main, "View", "Story Down");
                // The line and the text are selected, as a pick in the graphics view does, and deleted.
                main.LineObject[1].Selected = 1;
                main.TextObject[1].Selected = 1;
                Menu(main, "Edit", "Delete");
                // After the deletion, Story1's counts read 000.
                Assert.Equal("Plan View - Story1 - Z= 3 (m) 000", Shown());
                SetPlanView(main, "Story2");
                Assert.Equal(Story2, Shown());
                Menu(main, "View", "Story Down");
                // Switching away and back does not bring the deleted graphics back.
                Assert.Equal("Plan View - Story1 - Z= 3 (m) 000", Shown());
            }
        }

        [Fact]
        public void EachStoryKeepsItsGraphicsAfterTheProjectIsWrittenAndOpened()
        {
            using (var main = TwoStoriesWithGraphics())
            {
                // FreshAppData returns a folder path, and the project is written into it.
                Myglobals.TheFileName = Path.Combine(FreshAppData(), "stories.Amsf");
                main.SaveProjectFile(0);
                // theSaveIsDone is 1 once the write has completed.
                Assert.Equal(1, main.theSaveIsDone);
                main.OpenProjectFile(0, Myglobals.TheFileName);
                // The opened project starts on Story2 again, the story that was current when it
                // was saved.
                Assert.Equal(Story2, Shown());
                Menu(main, "View", "Story Down");
                Assert.Equal(Story1, Shown());
                SetPlanView(main, "Story2");
                Assert.Equal(Story2, Shown());
            }
        }
    }
}
