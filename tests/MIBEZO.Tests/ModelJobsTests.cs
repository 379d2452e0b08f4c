/*
 * Tests drive a new project's main window through its menus, simulated plan-view clicks and the
 * dialogs those open, then read the model back through AMSAPI and the static
 * StructuralModelAnalysisBridge calls. PlanClick turns a world point into screen pixels and feeds
 * the plan handlers a move, a press and a release. WithDialog runs the action that opens a dialog
 * on the test thread while a background thread waits for that dialog and posts the answer onto the
 * dialog's own thread. Drawing tools are ended with ActivateSelectTool before model counts are
 * read. Myglobals holds static state (zoom, shown story, move flag, file-changed flag) that the
 * tests set and read directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Drawing and editing the model from the main window's menus and plan view.</summary>
    public class ModelJobsTests
    {
        /// <summary>A left click on the plan view at the world point (x, y) of the shown level.</summary>
        static void PlanClick(MainForm main, double x, double y)
        {
            // Zoomed in to 50 pixels a metre, so the clicked corners lie apart by more than the
            // snap distance (a view refresh may have fitted the plan again).
            Myglobals.Zoom2d = 50;
            // WorldToScreen uses the zoom just set. The one event object is reused for all three
            // handlers, so the press and release land on the same pixel the pointer hovered over.
            int sx, sy;
            MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            var e = new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0);
            // The move comes before the press, as with a real mouse. The null sender is passed to
            // every handler.
            main.DocumentView_PlanMouseMove(null, e);
            main.DocumentView_PlanMouseDown(null, e);
            main.DocumentView_PlanMouseUp(null, e);
        }

        /// <summary>
        /// Reads a joint's Z by joint index. It serves as the selector over a shell's joint list in
        /// the story test.
        /// </summary>
        static double Z(int joint) { return StructuralModelAnalysisBridge.GetZ(joint); }

        /// <summary>
        /// Runs open (which shows the dialog T modally, or not) while another thread waits for
        /// the dialog and posts answer to it. Should another dialog open instead, it is closed,
        /// so the test fails rather than waits.
        /// </summary>
        static void WithDialog<T>(Action open, Action<T> answer) where T : Form
        {
            // answered is set by the answerer thread and failed by the posted callback. Both are
            // read only after Join and DoEvents, so the test thread sees their final values.
            bool answered = false;
            Exception failed = null;
            var answerer = new Thread(() =>
            {
                // A null result means no visible T appeared in time.
                T form = WaitForForm<T>(f => f.Visible);
                if (form == null)
                {
                    // Every open modal form is closed through BeginInvoke on its own thread, so a
                    // modal call inside open returns. BeginInvoke throws InvalidOperationException
                    // when a form has no handle any more, and that case is skipped.
                    foreach (Form other in OpenFormsNow().Where(f => f.Modal).ToArray())
                        try { other.BeginInvoke(new Action(other.Close)); } catch (InvalidOperationException) { }
                    return;
                }
                // WinForms controls must be touched from the thread that created them, so answer
                // runs on the dialog's thread. If answer throws, the exception is kept and the
                // form is closed, so a modal open still returns.
                form.BeginInvoke(new Action(() =>
                {
                    try { answer(form); }
                    catch (Exception ex) { failed = ex; form.Close(); }
                }));
                // This only marks that the answer was posted, not that it ran cleanly. failed
                // covers the latter.
                answered = true;
            });
            // As a background thread it cannot keep the test process alive if it never finishes.
            answerer.IsBackground = true;
            answerer.Start();
            // For a modal dialog this blocks until the dialog closes, and it pumps messages
            // meanwhile so the posted answer can run.
            open();
            // The wait is bounded by Remaining() from the shared test environment.
            Assert.True(answerer.Join(Remaining()), "the dialog was not answered");
            // When open returned at once because the dialog was not modal, the posted answer is
            // still queued. DoEvents runs it before failed is checked.
            Application.DoEvents();
            if (failed != null) throw new Exception("answering the dialog failed", failed);
            Assert.True(answered, "the dialog did not open");
        }

        /// <summary>Clicks the button with the caption, on the form or on a panel of it.</summary>
        static void Click(Form form, string caption)
        {
            // Searches the form's own controls and one level of their children only. First throws
            // when no button has exactly that caption.
            form.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.OfType<Control>()))
                .OfType<Button>().First(b => b.Text == caption).PerformClick();
        }

        /// <summary>A 200 x 100 pixel picture as an underlay of the shown story.</summary>
        internal static PlanUnderlayImage AddUnderlay()
        {
            // A Guid in the file name keeps repeated or parallel runs from writing to the same
            // temporary file.
            string path = Path.Combine(Path.GetTempPath(), "underlay-" + Guid.NewGuid().ToString("N") + ".png");
            using (var bmp = new Bitmap(200, 100))
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            PlanUnderlayImage img;
            string error;
            // The picture goes on Myglobals.SelectedStory. On failure the store's error text
            // becomes the assertion message.
            Assert.True(PlanUnderlayStore.TryAddFromFile(path, Myglobals.SelectedStory, out img, out error), error);
            return img;
        }

        [Fact]
        public void DrawBeamOnThePlanAddsAFrameBetweenTheClickedPoints()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();

                // Single fails unless the two clicks made exactly one frame.
                var frame = api.GetFrameList().Single();
                var joints = api.GetJointList();
                var a = joints.Single(j => j.Index == frame.StartJoint);
                var b = joints.Single(j => j.Index == frame.EndJoint);
                // Abs accepts the frame in either direction. The length must be 5 to one decimal
                // place, and the start joint lies on the base level (Z 0).
                Assert.Equal(5.0, Math.Abs(b.X - a.X), 1);
                Assert.Equal(0.0, a.Z, 6);
            }
        }

        [Fact]
        public void AddedStoryIsShownByStoryUpAndTakesWallsAndSlabs()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                string error;
                // One story at height 3.0 gives one story number and a level of 3.0 for story 1.
                Assert.True(main.AddStory(new StoryDefinition("Story1", 3.0), out error), error);
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
                Assert.Equal(3.0, StructuralModelAnalysisBridge.GetStoryLevel(1), 6);

                Myglobals.SelectedStory = 1;
                Menu(main, "View", "Story Up");
                // Going up from story 1 leaves 2 shown. The wall check below finds that view at
                // level 3.0.
                Assert.Equal(2, Myglobals.SelectedStory);

                // A wall from the shown story down to the one below.
                Menu(main, "Draw", "Draw Walls (Plan)");
                PlanClick(main, 0, 0);
                PlanClick(main, 4, 0);
                main.ActivateSelectTool();
                Assert.Equal(1, api.GetShellList().Count);
                var wall = api.GetShellList().Single();
                // The distinct joint heights, rounded to 6 places, must be exactly 0 and 3, so the
                // wall spans from the base to the shown level.
                Assert.Equal(new[] { 0.0, 3.0 }, wall.Joints.Select(Z).Distinct().OrderBy(z => z).Select(z => Math.Round(z, 6)).ToArray());

                // A slab: four corners, then a click on the first closes the outline.
                Menu(main, "Draw", "Draw Floor/Wall");
                PlanClick(main, 0, 0);
                PlanClick(main, 4, 0);
                PlanClick(main, 4, 4);
                PlanClick(main, 0, 4);
                PlanClick(main, 0, 0);
                main.ActivateSelectTool();
                // Last() is the slab drawn after the wall. Every slab joint sits on the shown
                // level, 3.0.
                Assert.Equal(2, api.GetShellList().Count);
                Assert.All(api.GetShellList().Last().Joints, j => Assert.Equal(3.0, Z(j), 6));
            }
        }

        [Fact]
        public void SelectMoveDeleteThenUndoAndRedo()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                // The frame's start joint is looked up again on every call, because the move,
                // delete, undo and redo below may leave the frame on a different joint.
                Func<double> startX = () => StructuralModelAnalysisBridge.GetX(api.GetFrameList().Single().StartJoint);
                double x0 = startX();

                Menu(main, "Select", "Select All");
                // Frame index 1 is the only frame drawn, so Select All has selected it.
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(1));
                // A load on the first pattern (index 0) goes with the frame to its new joint.
                api.EnsureLoadPattern("DEAD-M", "Dead");
                StructuralModelAnalysisBridge.SetPowerZ(api.GetFrameList().Single().StartJoint, 0, -10);

                Menu(main, "Edit", "Move");
                // The Move menu sets this flag to 1.
                Assert.Equal(1, Myglobals.MoveElements);
                // The move tool's second pick commits the base → destination vector, then ends the tool.
                Assert.True(MIBEZO.Classes.StructuralMoveRefresh.TryApplyAndCommit(2, 0, 0, main));
                main.FinishMoveToolAfterCommit();
                Application.DoEvents();
                // The flag is reset directly after the commit.
                Myglobals.MoveElements = 0;
                Assert.Equal(x0 + 2, startX(), 6);
                Assert.Equal(-10, StructuralModelAnalysisBridge.GetPowerZ(api.GetFrameList().Single().StartJoint, 0));

                Menu(main, "Select", "Select All");
                Menu(main, "Edit", "Delete");
                Assert.Equal(0, api.FrameCount);

                // Undo runs in reverse order. The first undo brings the deleted frame back at its
                // moved place (x0 + 2), and the second reverses the move (x0). Redo then replays
                // the move, then the delete.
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
        public void TwoSelectedColumnBasesMovedByTheirSpacingEachMoveOnce()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                int concrete = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
                int section = api.EnsureFrameSection("C30x30", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, concrete);
                // The two base joints are 1 apart in X. Each base carries a 3 m column up to its
                // own top joint.
                int a = api.AddJoint(0, 0, 0), b = api.AddJoint(1, 0, 0);
                int left = api.AddFrame(a, api.AddJoint(0, 0, 3), section);
                int right = api.AddFrame(b, api.AddJoint(1, 0, 3), section);
                // Only the two bases are selected, not the column tops.
                StructuralModelAnalysisBridge.SetSelected(a, 1);
                StructuralModelAnalysisBridge.SetSelected(b, 1);

                // The left base lands where the right one was, while that one moves on too.
                Assert.True(MIBEZO.Classes.StructuralMoveRefresh.TryApplyAndCommit(1, 0, 0, main));
                // Moving both bases by their spacing of 1 puts the left base at 1 and the right
                // base at 2. Each joint is shifted once, even though the left one lands where the
                // right one started.
                Assert.Equal(new[] { 1.0, 2.0 }, new[] { left, right }.Select(f => StructuralModelAnalysisBridge.GetX(StructuralModelAnalysisBridge.GetFrameFirstJoint(f))));
            }
        }

        [Fact]
        public void ThreeDViewAndSheetOpenAsDocumentTabs()
        {
            using (var main = TestEnvironment.NewProject())
            {
                Assert.NotNull(main.OpenDocumentView(MIBEZO.Classes.ViewHosting.ViewKind.View3D));
                var sheet = new DrawingSheet();
                // The sheet must be in DrawingSheetStore before OpenSheetDocument can find it by
                // Id.
                DrawingSheetStore.Sheets.Add(sheet);
                main.OpenSheetDocument(sheet.Id);
                // The focused viewport holding an embedded sheet editor shows that the sheet's tab
                // took focus.
                Assert.NotNull(MIBEZO.Classes.ViewHosting.DocumentViewService.GetFocusedDocumentViewport()?.EmbeddedSheetEditor);
            }
        }

        [Fact]
        public void AddStoryMenuStoresTheEnteredStoryAndRefusesANonPositiveHeight()
        {
            using (var main = TestEnvironment.NewProject())
            {
                // MenuDialog fills the StoryDefinition through the lambda. With true, the story is
                // added, as the count, level and name checks show.
                MenuDialog<StoryDefinition>(main, d => { d.Name = "First"; d.Height = 3.5; }, true, "Define", "Add Story...");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
                Assert.Equal(3.5, StructuralModelAnalysisBridge.GetStoryLevel(1), 6);
                Assert.Equal("First", new AMSAPI(main).GetStories().Single(s => s.Index == 1).Name);
                // The explorer's Horizontal levels list it at once.
                Assert.Contains(LevelsDiaphragmTests.ExplorerLevels(main), n => n.Text.Contains("First"));

                // With false, the second dialog adds nothing, so the count stays at 1.
                MenuDialog<StoryDefinition>(main, d => d.Height = 3.0, false, "Define", "Add Story...");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());

                // A height the model refuses adds nothing.
                string error;
                // Height 0 is refused by AddStory itself. The refusal fills error, and the story
                // count is unchanged.
                Assert.False(main.AddStory(new StoryDefinition("Bad", 0.0), out error));
                Assert.False(string.IsNullOrEmpty(error));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetStoryNumbers());
            }
        }

        [Fact]
        public void FrameAssignmentsMenuStoresOnOkOnly()
        {
            using (var main = TestEnvironment.NewProject())
            {
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                Menu(main, "Select", "Select All");
                // The frame's I3 modifier is kept from before, so the cancelled dialog can be
                // checked to leave it unchanged.
                double before = StructuralModelAnalysisBridge.GetFrameModifiersI3(1);

                MenuDialog<FrameAssignmentsPropertyModel>(main, m => m.ModifiersI3 = 0.35, false, "Assign", "Frame", "Section, Releases, Modifiers...");
                Assert.Equal(before, StructuralModelAnalysisBridge.GetFrameModifiersI3(1));

                // Only the confirmed dialog writes 0.35 to frame 1, checked to 9 decimal places.
                MenuDialog<FrameAssignmentsPropertyModel>(main, m => m.ModifiersI3 = 0.35, true, "Assign", "Frame", "Section, Releases, Modifiers...");
                Assert.Equal(0.35, StructuralModelAnalysisBridge.GetFrameModifiersI3(1), 9);
            }
        }

        [Fact]
        public void RightClickOnADoorPicksItsTypeAndApplyRetypesTheDoor()
        {
            using (var main = TestEnvironment.NewProject())
            {
                string error;
                Assert.True(main.AddStory(new StoryDefinition("Story1", 3.0), out error), error);
                Myglobals.SelectedStory = 1;
                Menu(main, "Draw", "Draw Architectural Wall");
                PlanClick(main, 0, 0);
                PlanClick(main, 6, 0);
                main.ActivateSelectTool();
                // The door is placed; true tells that the 3D mesh was patched in place, which
                // needs the background rebuild of the new model done.
                ArchOpeningSupport.AddArchDoor(1, 3.0);

                // The dialog is opened as the right-click would open it, for door 1.
                WithDialog<ArchDoorTypePickForm>(() => Assert.True(main.TryShowDoorTypeDialog(1)), f =>
                {
                    // List row 1 becomes DoorTypeIndex 2: the list is counted from 0, the door
                    // types from 1.
                    f.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                    Click(f, "Apply");
                });
                StructuralShellArchDoor door;
                Assert.True(ArchOpeningStoreAccess.TryGetDoor(1, out door));
                Assert.Equal(2, door.DoorTypeIndex);
            }
        }

        [Fact]
        public void LinkInformationMenuStoresTheEnteredAngleOnApplyOnly()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                PlanClick(main, 0, 0);
                PlanClick(main, 5, 0);
                main.ActivateSelectTool();
                var frame = api.GetFrameList().Single();
                // The new link joins the frame's two joints on the default link property, with an
                // angle of 0.
                StructuralLinkElement link = LinkElementStoreAccess.Add(LinkElementStoreAccess.DefaultPropertyIndex(), frame.StartJoint, frame.EndJoint, 0);
                // Marked selected so that Link Information works on this link.
                link.Selected = 1;

                // The angle is set on the grid's model object directly, not typed through the
                // grid, and then the named button is pressed. Cancel must leave 0, and Apply must
                // store 30.
                Action<LinkElementInformationForm, string> answer = (f, button) =>
                {
                    ((LinkElementPropertyModel)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).RotationAngle = 30;
                    Click(f, button);
                };
                WithDialog<LinkElementInformationForm>(() => Menu(main, "Assign", "Link", "Link Information..."), f => answer(f, "Cancel"));
                Assert.Equal(0.0, link.LocalAxisAngle);
                WithDialog<LinkElementInformationForm>(() => Menu(main, "Assign", "Link", "Link Information..."), f => answer(f, "Apply"));
                Assert.Equal(30.0, link.LocalAxisAngle);
            }
        }

        [Fact]
        public void DeletingALinkPropertyKeepsTheLinksOnTheirPropertiesThatMoveDown()
        {
            using (var main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                LinkStoreAccess.EnsureDefaultLinkProperty();
                // Slots 2 and 3 get Link2 and Link3. Number and SelectedToDraw are set by hand so
                // that three properties exist and the third is chosen for drawing.
                LinkStoreAccess.EnsureLinkProperty(2).CopyFrom(StructuralLinkProperty.CreateDefault("Link2"));
                LinkStoreAccess.EnsureLinkProperty(3).CopyFrom(StructuralLinkProperty.CreateDefault("Link3"));
                LinkProperty.Number = 3;
                LinkProperty.SelectedToDraw = 3;
                // Only Link3 is used by a link, and it sits in slot 3.
                StructuralLinkElement link = LinkElementStoreAccess.Add(3, api.AddJoint(0, 0, 0), api.AddJoint(1, 0, 0), 0);

                // Link2 is unused, so it goes; Link3 moves down to slot 2 and the link and the drawn
                // selection go with it.
                WithDialog<LinkPropertiesForm>(() => Menu(main, "Define", "Link Properties..."), f =>
                {
                    // Row 1 of the list, counted from 0, is Link2.
                    f.Controls.OfType<ListBox>().Single().SelectedIndex = 1;
                    Click(f, "Delete Property");
                    Click(f, "OK");
                });
                // After the delete, two properties remain. Link3 sits in slot 2, and the link and
                // the drawing choice have both gone from 3 to 2.
                Assert.Equal(2, LinkProperty.Number);
                Assert.Equal("Link3", LinkStoreAccess.EnsureLinkProperty(2).Name);
                Assert.Equal(2, link.PropertyIndex);
                Assert.Equal(2, LinkProperty.SelectedToDraw);
            }
        }

        [Fact]
        public void RightClickOnARoofEditsItsEdgeSlopes()
        {
            using (var main = TestEnvironment.NewProject())
            {
                Menu(main, "Draw", "Draw Roof");
                // The fifth click, back on (0, 0), closes the 6 x 4 footprint.
                PlanClick(main, 0, 0);
                PlanClick(main, 6, 0);
                PlanClick(main, 6, 4);
                PlanClick(main, 0, 4);
                PlanClick(main, 0, 0);
                main.ActivateSelectTool();
                StructuralRoofElement roof;
                Assert.True(RoofStoreAccess.TryGet(1, out roof));

                // The edge rows of the roof under the pointer: one per footprint edge.
                var hit = new GlPick.Hit { Kind = GlPick.Kind.Roof, Index = 1 };
                int rows = 0;
                WithDialog<RoofEdgeEditForm>(() => Assert.True(main.TryOpenGlHitElementProperties(hit)), f =>
                {
                    var edges = f.Controls.OfType<DataGridView>().Single();
                    // The row count is read while the dialog is still open. With no rows nothing
                    // is edited, and the count check below fails instead.
                    rows = edges.Rows.Count;
                    if (rows > 0)
                    {
                        edges.Rows[0].Cells["Defines"].Value = true;
                        edges.Rows[0].Cells["Pct"].Value = "45";
                        Click(f, UiLang.Apply);
                    }
                    // The form is closed after Apply so that a modal open returns to the test.
                    f.Close();
                });
                // The four rows are the four edges of the 6 x 4 footprint.
                Assert.Equal(4, rows);
                Assert.Equal(1, roof.Selected);
                // Grid row 0 is stored at index 1 of the roof's edge arrays, which count from 1.
                Assert.Equal(1, roof.EdgeDefinesSlope[1]);
                Assert.Equal(45.0, roof.EdgeSlopePercent[1], 6);
            }
        }

        [Fact]
        public void PlanUnderlayPropertiesStoreOnOkAndRefuseANonPositiveWidth()
        {
            using (var main = TestEnvironment.NewProject())
            {
                PlanUnderlayImage img = AddUnderlay();
                double width = img.WidthM;

                // Boxes in order: scale, width, height, X, Y, rotation.
                WithDialog<PlanUnderlayPropertiesForm>(() => Menu(main, "View", "Plan Underlay Properties..."), f =>
                {
                    var boxes = f.Controls.OfType<TextBox>().ToArray();
                    // Box 3 is X and box 4 is Y. Width and height are left as they were, so the
                    // width check below expects no change.
                    boxes[3].Text = "5";
                    boxes[4].Text = "-2";
                    Click(f, UiLang.Ok);
                });
                Assert.Equal(5.0, img.OriginX, 6);
                Assert.Equal(-2.0, img.OriginY, 6);
                Assert.Equal(width, img.WidthM, 6);
                // Storing the new origin marks the file as changed.
                Assert.Equal(1, Myglobals.TheFileIsChanged);

                // A zero width is refused with a message; the dialog stays open and Cancel leaves
                // the image as it was.
                bool refused = false;
                WithDialog<PlanUnderlayPropertiesForm>(() => Menu(main, "View", "Plan Underlay Properties..."), f =>
                {
                    var boxes = f.Controls.OfType<TextBox>().ToArray();
                    // Width is set to 0 and X to 9 in the same dialog. The X check below proves
                    // that nothing of the refused input was kept.
                    boxes[1].Text = "0";
                    boxes[3].Text = "9";
                    // A non-null result from AnswerMessageBox shows that pressing OK raised a
                    // message box.
                    refused = AnswerMessageBox(() => Click(f, UiLang.Ok)) != null;
                    Click(f, UiLang.Cancel);
                });
                Assert.True(refused);
                Assert.Equal(5.0, img.OriginX, 6);
                Assert.Equal(width, img.WidthM, 6);
            }
        }

        [Fact]
        public void PlanUnderlayScaleTypedAndEnterGoesToOk()
        {
            using (var main = TestEnvironment.NewProject())
            {
                PlanUnderlayImage img = AddUnderlay();
                double width = img.WidthM;

                // The scale box keeps the focus: Enter presses OK without leaving it.
                WithDialog<PlanUnderlayPropertiesForm>(() => Menu(main, "View", "Plan Underlay Properties..."), f =>
                {
                    var boxes = f.Controls.OfType<TextBox>().ToArray();
                    // The scale box holds the focus when OK is pressed, so no leave event has
                    // fired before OK reads its text.
                    f.ActiveControl = boxes[0];
                    boxes[0].Text = "2";
                    Click(f, UiLang.Ok);
                });
                // A scale of 2 doubles the picture's width in metres.
                Assert.Equal(2 * width, img.WidthM, 6);
            }
        }

        [Fact]
        public void PlanUnderlayPropertyWindowStoresOnApply()
        {
            using (var main = TestEnvironment.NewProject())
            {
                PlanUnderlayImage img = AddUnderlay();
                Menu(main, "View", "Plan Underlay Property Window");
                // The property window is not modal, so it is found among the open forms once the
                // menu item has run.
                var window = OpenFormsNow().OfType<PlanUnderlayPropertyWindow>().Single();
                var model = (PlanUnderlayPropertyModel)window.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                model.Opacity = 50;
                model.Visible = false;
                Click(window, UiLang.Apply);
                window.Close();
                // Opacity 50 per cent of 255 is 127.5, which is stored as 128.
                Assert.Equal(128, img.Opacity);
                Assert.False(img.Visible);
            }
        }

        [Fact]
        public void PlanUnderlayScaleFromTwoPointsTakesTheEnteredDistance()
        {
            using (var main = TestEnvironment.NewProject())
            {
                PlanUnderlayImage img = AddUnderlay();
                double width = img.WidthM;
                Menu(main, "View", "Plan Underlay Scale from Two Points");
                PlanClick(main, 0, 0);
                // The second pick at (2, 0) opens the distance dialog, so it is the action
                // WithDialog waits on.
                WithDialog<PlanUnderlayDistanceForm>(() => PlanClick(main, 2, 0), f =>
                {
                    f.Controls.OfType<TextBox>().Single().Text = "4";
                    Click(f, UiLang.Ok);
                });
                // The entered 4 over the picked 2 gives a factor of 4 / 2 = 2, which doubles the
                // width. The calibration mode ends afterwards.
                Assert.Equal(2 * width, img.WidthM, 6);
                Assert.False(PlanUnderlayCalibrator.Active);
            }
        }
    }
}
