using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>Drawing and editing the model from the main window's menus and plan view.</summary>
    public class ModelJobsTests
    {
        static MainForm NewProject()
        {
            TestEnvironment.FreshAppData();
            var main = new MainForm(null);
            // The views draw into the open main window, so it is shown; the first-run licence
            // notice it opens is answered with the free version.
            var closer = new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    Form notice = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is StartupTrialDialog);
                    if (notice != null)
                    {
                        Button free = notice.Controls.OfType<Button>().First(c => c.Text.StartsWith("Continue"));
                        notice.BeginInvoke(new Action(free.PerformClick));
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
            closer.IsBackground = true;
            closer.Start();
            main.Show();
            closer.Join(12000);
            Application.DoEvents();
            Myglobals.TheFileIsChanged = 0;
            main.MakeNewFile(0);
            return main;
        }

        /// <summary>Clicks the menu item at the caption path (e.g. "Draw", "Draw Beam/Column").</summary>
        static void Menu(MainForm main, params string[] path)
        {
            ToolStripItemCollection items = main.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string caption in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == caption);
                items = item.DropDownItems;
            }
            item.PerformClick();
            // Work a command defers to the message loop (e.g. the undo step of a delete) runs.
            Application.DoEvents();
        }

        /// <summary>A left click on the plan view at the world point (x, y) of the shown level.</summary>
        static void PlanClick(MainForm main, double x, double y)
        {
            // Zoomed in to 50 pixels a metre, so the clicked corners lie apart by more than the
            // snap distance (a view refresh may have fitted the plan again).
            Myglobals.Zoom2d = 50;
            int sx, sy;
            MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            var e = new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0);
            main.DocumentView_PlanMouseMove(null, e);
            main.DocumentView_PlanMouseDown(null, e);
            main.DocumentView_PlanMouseUp(null, e);
        }

        /// <summary>
        /// Runs the menu command that opens a property-grid dialog; while it is open the draft
        /// the grid shows is edited and the dialog is closed with OK or Cancel.
        /// </summary>
        static void MenuDialog<T>(MainForm main, Action<T> edit, bool ok, params string[] path) where T : class
        {
            bool answered = false;
            var answer = new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    var form = Application.OpenForms.Cast<Form>().OfType<SectionPropertyGridForm>().FirstOrDefault();
                    if (form != null && form.IsHandleCreated)
                    {
                        form.Invoke(new Action(() =>
                        {
                            var grid = form.Controls.OfType<PropertyGrid>().Single();
                            edit((T)grid.SelectedObject);
                            form.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
                        }));
                        answered = true;
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
            answer.IsBackground = true;
            answer.Start();
            Menu(main, path);
            answer.Join(12000);
            Assert.True(answered, "the dialog did not open");
        }

        static double Z(int joint) { return StructuralModelAnalysisBridge.GetZ(joint); }

        [Fact]
        public void DrawBeamOnThePlanAddsAFrameBetweenTheClickedPoints()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();

                var frame = api.GetFrameList().Single();
                var joints = api.GetJointList();
                var a = joints.Single(j => j.Index == frame.StartJoint);
                var b = joints.Single(j => j.Index == frame.EndJoint);
                Assert.Equal(5.0, Math.Abs(b.X - a.X), 1);
                Assert.Equal(0.0, a.Z, 6);
            }
        }

        [Fact]
        public void AddedStoryIsShownByStoryUpAndTakesWallsAndSlabs()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                string error;
                Assert.True(main.AddStory(new StoryDefinition("Story1", 3.0), out error), error);
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
                Assert.Equal(3.0, StructuralModelAnalysisBridge.GetStoryLevel(1), 6);

                Myglobals.SelectedStory = 1;
                Menu(main, "View", "Story Up");
                Assert.Equal(2, Myglobals.SelectedStory);

                // A wall from the shown story down to the one below.
                Menu(main, "Draw", "Draw Walls (Plan)");
                PlanClick(main, 0, 0);
                PlanClick(main, 4, 0);
                main.ActivateSelectTool();
                Assert.Equal(1, api.GetShellList().Count);
                var wall = api.GetShellList().Single();
                Assert.Equal(new[] { 0.0, 3.0 }, wall.Joints.Select(Z).Distinct().OrderBy(z => z).Select(z => Math.Round(z, 6)).ToArray());

                // A slab: four corners, then a click on the first closes the outline.
                Menu(main, "Draw", "Draw Floor/Wall");
                PlanClick(main, 0, 0);
                PlanClick(main, 4, 0);
                PlanClick(main, 4, 4);
                PlanClick(main, 0, 4);
                PlanClick(main, 0, 0);
                main.ActivateSelectTool();
                Assert.Equal(2, api.GetShellList().Count);
                Assert.All(api.GetShellList().Last().Joints, j => Assert.Equal(3.0, Z(j), 6));
            }
        }

        [Fact]
        public void SelectMoveDeleteThenUndoAndRedo()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                Func<double> startX = () => StructuralModelAnalysisBridge.GetX(api.GetFrameList().Single().StartJoint);
                double x0 = startX();

                Menu(main, "Select", "Select All");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(1));

                Menu(main, "Edit", "Move");
                Assert.Equal(1, Myglobals.MoveElements);
                // The move tool's second pick commits the base → destination vector, then ends the tool.
                Assert.True(MIBEZO.Classes.StructuralMoveRefresh.TryApplyAndCommit(2, 0, 0, main));
                main.FinishMoveToolAfterCommit();
                Application.DoEvents();
                Myglobals.MoveElements = 0;
                Assert.Equal(x0 + 2, startX(), 6);

                Menu(main, "Select", "Select All");
                Menu(main, "Edit", "Delete");
                Assert.Equal(0, api.FrameCount);

                Menu(main, "Edit", "Undo");
                Assert.Equal(1, api.FrameCount);
                Assert.Equal(x0 + 2, startX(), 6);
                Menu(main, "Edit", "Undo");
                Assert.Equal(x0, startX(), 6);
                Menu(main, "Edit", "Redo");
                Assert.Equal(x0 + 2, startX(), 6);
                Menu(main, "Edit", "Redo");
                Assert.Equal(0, api.FrameCount);
            }
        }

        [Fact]
        public void ThreeDViewAndSheetOpenAsDocumentTabs()
        {
            using (var main = NewProject())
            {
                Assert.NotNull(main.OpenDocumentView(MIBEZO.Classes.ViewHosting.ViewKind.View3D));
                var sheet = new DrawingSheet();
                DrawingSheetStore.Sheets.Add(sheet);
                main.OpenSheetDocument(sheet.Id);
                Assert.NotNull(MIBEZO.Classes.ViewHosting.DocumentViewService.GetFocusedDocumentViewport()?.EmbeddedSheetEditor);
            }
        }

        [Fact]
        public void AddStoryMenuStoresTheEnteredStoryAndRefusesANonPositiveHeight()
        {
            using (var main = NewProject())
            {
                MenuDialog<StoryDefinition>(main, d => { d.Name = "First"; d.Height = 3.5; }, true, "Define", "Add Story...");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
                Assert.Equal(3.5, StructuralModelAnalysisBridge.GetStoryLevel(1), 6);
                Assert.Equal("First", new AMSAPI(main).GetStories().Single(s => s.Index == 1).Name);

                MenuDialog<StoryDefinition>(main, d => d.Height = 3.0, false, "Define", "Add Story...");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());

                // A height the model refuses adds nothing.
                string error;
                Assert.False(main.AddStory(new StoryDefinition("Bad", 0.0), out error));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
            }
        }

        [Fact]
        public void FrameAssignmentsMenuStoresOnOkOnly()
        {
            using (var main = NewProject())
            {
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                Menu(main, "Select", "Select All");
                double before = StructuralModelAnalysisBridge.GetFrameModifiersI3(1);

                MenuDialog<FrameAssignmentsPropertyModel>(main, m => m.ModifiersI3 = 0.35, false, "Assign", "Frame", "Section, Releases, Modifiers...");
                Assert.Equal(before, StructuralModelAnalysisBridge.GetFrameModifiersI3(1));

                MenuDialog<FrameAssignmentsPropertyModel>(main, m => m.ModifiersI3 = 0.35, true, "Assign", "Frame", "Section, Releases, Modifiers...");
                Assert.Equal(0.35, StructuralModelAnalysisBridge.GetFrameModifiersI3(1), 9);
            }
        }
    }
}
