/*
 * Drives the 3D tab and the Rendered 3D View of a new project with synthetic mouse events and
 * checks the model that results. The helpers find the client pixel of a model point through each
 * view's own projection: AmsDraw for the tab, and GlPick after PreparePickMatrices for the
 * rendered view. They then raise the control's protected mouse handlers by reflection, so each
 * click goes down the same handler path as real input. The tests share static state in Myglobals
 * and StructuralModelAnalysisBridge, so camera, zoom and tool are set before each projection or
 * click.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MIBEZO.Classes.View3D;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Drawing, picking and editing with the mouse in the 3D tab and the Rendered 3D View.</summary>
    public class View3DMouseTests
    {
        /// <summary>
        /// Control's OnMouseDown, OnMouseMove and similar handlers are protected, so they are found
        /// by name and invoked through reflection. If a handler name is misspelt, GetMethod returns
        /// null and Invoke then throws a NullReferenceException.
        /// </summary>
        static void Raise(Control c, string handler, MouseEventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        /// <summary>A left click (move, down, up) on the 3D tab at the pixels it shows the model point at.</summary>
        static void TabClick(ViewportControl tab, double x, double y, double z)
        {
            float sx, sy;
            // Pushes the shared 3D camera into AmsDraw before projecting, so the pixel found
            // follows the angles, zoom and origin the tab uses now.
            MIBEZO.Classes.View3D.ViewCamera3D.Shared.ApplyToAmsDraw();
            AmsDraw.Get3DCoordinateF(x, y, z, out sx, out sy);
            // The projected point must fall inside the overlay box; otherwise the test fails here
            // instead of at a later element count.
            Assert.InRange(sx, 0, tab.OverlayBox.ClientSize.Width - 1);
            Assert.InRange(sy, 0, tab.OverlayBox.ClientSize.Height - 1);
            // Rounding to whole pixels can shift a click by up to half a pixel, which is 0.02 m at
            // 25 pixels a metre.
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(sx), (int)Math.Round(sy), 0);
            // The move is sent before the press so that any hover or snap state is already at the
            // click point when the button goes down.
            Raise(tab.OverlayBox, "OnMouseMove", e);
            Raise(tab.OverlayBox, "OnMouseDown", e);
            Raise(tab.OverlayBox, "OnMouseUp", e);
            // Pumps the message queue so that work posted by the handlers runs before the caller
            // checks the model.
            Application.DoEvents();
        }

        /// <summary>A model with one 3 m story shown, and the 3D tab turned to look at it from an angle.</summary>
        static ViewportControl StoryAnd3DTab(MainForm main)
        {
            string error;
            // AddStory returns false and fills in error when it refuses a story; the assertion
            // then shows that message.
            Assert.True(main.AddStory(new StoryDefinition("Story1", 3.0), out error), error);
            Myglobals.SelectedStory = 1;
            Menu(main, "View", "Story Up");
            ViewportControl tab = main.OpenDocumentView(ViewKind.View3D);
            Application.DoEvents();
            // Turned to look at the model from an angle, 25 pixels a metre.
            MIBEZO.Classes.View3D.View3DOrbitCamera.ApplyAngles(30, 50);
            Myglobals.Zoom3d = 0.5;
            Myglobals.startX3d = 400;
            Myglobals.startY3d = 400;
            // Copies the camera globals just set into the tab's session, so the tab's own state
            // matches the camera that TabClick projects with.
            tab.Session.CaptureFromMyglobals();
            return tab;
        }

        static void TabRightClick(ViewportControl tab)
        {
            // The pixel (5,5) is fixed because only the button matters here; the stair and railing
            // loops send this after each two-click run.
            var e = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);
            Raise(tab.OverlayBox, "OnMouseDown", e);
            Raise(tab.OverlayBox, "OnMouseUp", e);
        }

        [Fact]
        public void ClicksInThe3DTabDrawColumnsPilesStairsRailingsDoorsAndWindows()
        {
            // NewProject gives a fresh main window, and the using block disposes of it at the end
            // of the test.
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                var tab = StoryAnd3DTab(main);
                Menu(main, "Draw", "Quick Draw Columns");
                // Two columns are placed at (2,3) and (6,3), each clicked at z = 3, the top of the
                // 3 m story.
                TabClick(tab, 2, 3, 3);
                TabClick(tab, 6, 3, 3);
                var columns = api.GetFrameList();
                Assert.Equal(2, columns.Count);
                var joints = api.GetJointList();
                // The first column's EndJoint is taken as its top; its plan position must match
                // the first click within one pixel.
                var top = joints.Single(j => j.Index == columns[0].EndJoint);
                // Within the 0.04 m a pixel spans.
                Assert.InRange(top.X, 1.9, 2.1);
                Assert.InRange(top.Y, 2.9, 3.1);

                Menu(main, "Draw", "Draw Pile Foundation");
                TabClick(tab, 2, 3, 3);
                TabClick(tab, 6, 3, 3);
                // The two piles, clicked at the column points, are counted through the bridge's
                // shell count.
                Assert.Equal(2, StructuralModelAnalysisBridge.GetShellCount());

                Menu(main, "Draw", "Draw Stairs");
                // Stairs run 3 m along x, at y = 6 and then y = 9. The menu item is chosen again
                // only between the two stairs, after the first stair's right click.
                for (int i = 0; i < 2; i++)
                {
                    TabClick(tab, 0, 6 + 3 * i, 3);
                    TabClick(tab, 3, 6 + 3 * i, 3);
                    TabRightClick(tab);
                    if (i == 0) Menu(main, "Draw", "Draw Stairs");
                }
                Assert.Equal(2, Stair.Number);

                Menu(main, "Draw", "Draw Railing");
                for (int i = 0; i < 2; i++)
                {
                    // Railings run 4 m along x, at y = 14 and y = 15. Each is ended by a right
                    // click, and the tool is not chosen again between them.
                    TabClick(tab, 0, 14 + i, 3);
                    TabClick(tab, 4, 14 + i, 3);
                    TabRightClick(tab);
                }
                Assert.Equal(2, Railing.Number);

                // An architectural wall drawn on the plan takes the doors and windows.
                Menu(main, "Draw", "Draw Architectural Wall");
                foreach (double x in new[] { 0.0, 10.0 })
                {
                    // Zoom2d is reset before each WorldToScreen call, so plan pixels come from a
                    // fixed scale of 50.
                    Myglobals.Zoom2d = 50;
                    int px, py;
                    // The wall runs from (0,20) to (10,20) on the plan. The doors and windows
                    // below are clicked on that line.
                    MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(x, 20, out px, out py);
                    var e = new MouseEventArgs(MouseButtons.Left, 1, px, py, 0);
                    // The plan handlers are called directly with a null sender, in the same move,
                    // down, up order that TabClick uses.
                    main.DocumentView_PlanMouseMove(null, e);
                    main.DocumentView_PlanMouseDown(null, e);
                    main.DocumentView_PlanMouseUp(null, e);
                }
                // Picking the select tool ends the wall run before the door tool is chosen.
                main.ActivateSelectTool();
                // Each opening needs its menu item chosen again. Doors go at x = 2 and x = 5,
                // windows at x = 7 and x = 9, all at y = 20 and z = 3.
                foreach (double x in new[] { 2.0, 5.0 })
                {
                    Menu(main, "Draw", "Draw Door");
                    TabClick(tab, x, 20, 3);
                }
                foreach (double x in new[] { 7.0, 9.0 })
                {
                    Menu(main, "Draw", "Draw Window");
                    TabClick(tab, x, 20, 3);
                }
                Assert.Equal(2, ShellArchDoor.Number);
                Assert.Equal(2, ShellArchWindow.Number);

                // With no tool, a click picks the column under the pointer.
                main.ActivateSelectTool();
                // Clicks half way up the column at (6,3).
                TabClick(tab, 6, 3, 1.5);
                // GetFrameSelected is passed as a method group over the 1-based frame numbers 1
                // and 2. The expected {0, 1} means only the second column is picked.
                Assert.Equal(new[] { 0, 1 }, new[] { 1, 2 }.Select(StructuralModelAnalysisBridge.GetFrameSelected).ToArray());
            }
        }

        /// <summary>
        /// A pinned beam at level 3, analysed with its deformed shape shown: Draw Beam/Column,
        /// Quick Draw Columns, Draw Floor/Wall and Draw Walls (Plan) on the plan, and Draw
        /// Beam/Column in the 3D tab, place nothing; after Analyze > Unlock Model the beam tool
        /// draws again.
        /// </summary>
        [Fact]
        public void AnAnalysedModelTakesNoDrawnElementsUntilItIsUnlocked()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                var tab = StoryAnd3DTab(main);
                // The rectangular section is 0.5 deep and 0.3 wide. The material number that
                // EnsureMaterial returns goes straight into the section.
                int sec = api.EnsureFrameSection("B300x500-L", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, api.EnsureMaterial("C25-L", 25000, 0.2, 25, 400, 500));
                int pat = api.EnsureLoadPattern("LIVE-L", "Live");
                // A 6 m beam at z = 3 carries a uniform gravity load of 10 in LIVE-L and is pinned
                // at both ends, so the analysis has a supported model to solve.
                int a = api.AddJoint(0, 0, 3), b = api.AddJoint(6, 0, 3);
                api.AddFrameUniformLoad(api.AddFrame(a, b, sec), pat, 10, ShellLoadDirectionKind.Gravity);
                api.SetSupport(a, SupportType.Pinned);
                api.SetSupport(b, SupportType.Pinned);
                Menu(main, "Analyze", "Run Analysis");
                // The deformed-shape form is shown with LIVE-L and accepted with OK; DrawDiagram
                // is then expected to be 3.
                using (var deformed = new ShowDeformedShapeForm()) AnalysisResultsTests.PressOk(main, deformed, "LIVE-L");
                Assert.Equal(3, Myglobals.DrawDiagram);

                // Each job pairs a Draw menu item with flat x,y click pairs for
                // PlanMouseTests.Clicks: two points for a beam, one for a column, four for the
                // floor ending back on its first point, and two for the wall.
                var plan = new (string item, double[] xy)[]
                {
                    ("Draw Beam/Column", new double[] { 0, 2, 4, 2 }),
                    ("Quick Draw Columns", new double[] { 6, 0 }),
                    ("Draw Floor/Wall", new double[] { 0, 4, 4, 4, 4, 8, 0, 4 }),
                    ("Draw Walls (Plan)", new double[] { 0, 10, 4, 10 }),
                };
                foreach (var job in plan)
                {
                    Menu(main, "Draw", job.item);
                    PlanMouseTests.Clicks(main, job.xy);
                    // Picking the select tool after each job ends it, so no tool carries over into
                    // the next job.
                    main.ActivateSelectTool();
                }
                Menu(main, "Draw", "Draw Beam/Column");
                TabClick(tab, 0, 2, 3);
                TabClick(tab, 4, 2, 3);
                main.ActivateSelectTool();
                // One frame, the analysed beam, and no shells means none of the plan or tab clicks
                // added anything while the model was locked.
                Assert.Equal(new[] { 1, 0 }, new[] { api.FrameCount, StructuralModelAnalysisBridge.GetShellCount() });

                // Analyze > Unlock Model, answered OK.
                main.ApiUnlockModelForEdit();
                Menu(main, "Draw", "Draw Beam/Column");
                PlanMouseTests.Clicks(main, 0, 2, 4, 2);
                main.ActivateSelectTool();
                // After the unlock, the same plan clicks add a second frame.
                Assert.Equal(2, api.FrameCount);
            }
        }

        /// <summary>View > Rendered 3D View, with two frames drawn on the plan: (0,0)-(4,0) and (4,0)-(4,3).</summary>
        static RenderForm TwoFramesAndRenderedView(MainForm main, out PictureBox box)
        {
            // The frames are drawn before the rendered view opens, so it has elements to show and
            // pick.
            DrawTwoFrames(main);
            ViewportControl vp = main.ActivateOrOpenView3DRendered();
            Application.DoEvents();
            // Single throws unless the viewport holds exactly one RenderForm.
            RenderForm rf = vp.Controls.OfType<RenderForm>().Single();
            // The private pictureBox1 field is read by reflection, because it is the surface that
            // receives the mouse events.
            box = (PictureBox)typeof(RenderForm).GetField("pictureBox1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rf);
            return rf;
        }

        /// <summary>
        /// The three clicks chain into two frames, (0,0)-(4,0) and (4,0)-(4,3), that share the
        /// joint at (4,0). JointXY below expects joints 1 to 3 in this click order.
        /// </summary>
        static void DrawTwoFrames(MainForm main)
        {
            Menu(main, "Draw", "Draw Beam/Column");
            foreach (var p in new[] { new[] { 0.0, 0.0 }, new[] { 4.0, 0.0 }, new[] { 4.0, 3.0 } })
            {
                Myglobals.Zoom2d = 50;
                int px, py;
                MIBEZO.Classes.PlanView.PlanSelectionRect.WorldToScreen(p[0], p[1], out px, out py);
                var e = new MouseEventArgs(MouseButtons.Left, 1, px, py, 0);
                main.DocumentView_PlanMouseMove(null, e);
                main.DocumentView_PlanMouseDown(null, e);
                main.DocumentView_PlanMouseUp(null, e);
            }
            main.ActivateSelectTool();
        }

        /// <summary>A left click on the Rendered 3D View at the pixels its camera shows the model point at.</summary>
        static void RenderClick(RenderForm rf, PictureBox box, double x, double y, double z)
        {
            // Sets the pick matrices for the picture box's current client size, so GlPick projects
            // with the camera the view is using now.
            typeof(RenderForm).GetMethod("PreparePickMatrices", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(rf, new object[] { box.ClientSize.Width, box.ClientSize.Height });
            float sx, sy;
            // TryProjectDraderexToClient reports through its return value whether the point could
            // be projected; the test requires that it could.
            Assert.True(GlPick.TryProjectDraderexToClient(x, y, z, out sx, out sy));
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(sx), (int)Math.Round(sy), 0);
            Raise(box, "OnMouseMove", e);
            Raise(box, "OnMouseDown", e);
            Raise(box, "OnMouseUp", e);
            Application.DoEvents();
        }

        /// <summary>
        /// Returns joints 1 to n as a flat list of X, Y pairs rounded to 0.1, dropping Z. The
        /// rounding absorbs floating error left by moves and pastes.
        /// </summary>
        static double[] JointXY()
        {
            int n = StructuralModelAnalysisBridge.GetJointCount();
            return Enumerable.Range(1, n).SelectMany(j => new[] { Math.Round(StructuralModelAnalysisBridge.GetX(j), 1), Math.Round(StructuralModelAnalysisBridge.GetY(j), 1) }).ToArray();
        }

        [Fact]
        public void AWindowInTheRendered3DViewSelectsTwoFramesAndEditMoveMovesThemByTheClickedPoints()
        {
            using (var main = NewProject())
            {
                PictureBox box;
                RenderForm rf = TwoFramesAndRenderedView(main, out box);
                // Manipulate mode: a window drawn left to right round both frames selects them.
                rf.Controls.Find("radioManipulate", true).OfType<RadioButton>().First().Checked = true;
                typeof(RenderForm).GetMethod("PreparePickMatrices", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(rf, new object[] { box.ClientSize.Width, box.ClientSize.Height });
                // Starts the bounding box at the extreme float values, so the first projected
                // joint sets every edge.
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                for (int j = 1; j <= 3; j++)
                {
                    float sx, sy;
                    // All three joints are projected at z = 0, the level they were drawn at; the
                    // success flag is not checked here.
                    GlPick.TryProjectDraderexToClient(StructuralModelAnalysisBridge.GetX(j), StructuralModelAnalysisBridge.GetY(j), 0, out sx, out sy);
                    x0 = Math.Min(x0, sx); y0 = Math.Min(y0, sy); x1 = Math.Max(x1, sx); y1 = Math.Max(y1, sy);
                }
                // Down 10 px above and left of the box and up 10 px below and right, so the window
                // is dragged left to right with a margin round all three joints.
                Raise(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)x0 - 10, (int)y0 - 10, 0));
                // The move carries a click count of 0, as during a real drag with the button held.
                Raise(box, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (int)x1 + 10, (int)y1 + 10, 0));
                Raise(box, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, (int)x1 + 10, (int)y1 + 10, 0));
                Assert.Equal(new[] { 1, 1 }, new[] { 1, 2 }.Select(StructuralModelAnalysisBridge.GetFrameSelected).ToArray());
                Menu(main, "Edit", "Move");
                // The base point (0,0,0) and target (2,5,0) give an offset of (2,5). Joint (0,0)
                // moves to (2,5), (4,0) to (6,5), and (4,3) to (6,8).
                RenderClick(rf, box, 0, 0, 0);
                RenderClick(rf, box, 2, 5, 0);
                Assert.Equal(new[] { 2.0, 5.0, 6.0, 5.0, 6.0, 8.0 }, JointXY());
                // MoveElements back at 0 shows the second click ended the move, and two frames
                // show nothing was copied.
                Assert.Equal(0, Myglobals.MoveElements);
                Assert.Equal(2, StructuralModelAnalysisBridge.GetFrameCount());
            }
        }

        [Fact]
        public void CopyPasteInTheRendered3DViewFromAFreshDataFolderAddsTwoFrames()
        {
            // The current data folder is saved so it can be restored after the test changes it.
            string dataFolder = Myglobals.theApplicationData;
            using (var main = NewProject())
            {
                // The data folder the program starts on, here the fresh one NewProject made.
                Myglobals.theApplicationData = Environment.GetEnvironmentVariable("AMS_APPDATA");
                // The Blocks folder does not exist yet in the new data folder, so the copy and
                // paste below must work without it.
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(Myglobals.theApplicationData, "Blocks")));
                PictureBox box;
                RenderForm rf = TwoFramesAndRenderedView(main, out box);
                Menu(main, "Select", "Select All");
                Menu(main, "Edit", "Copy");
                // The base point (0,0,0) and paste point (0,6,0) add copies shifted 6 m in y, with
                // joints 4 to 6 at (0,6), (4,6) and (4,9), giving four frames.
                RenderClick(rf, box, 0, 0, 0);
                RenderClick(rf, box, 0, 6, 0);
                Assert.Equal(4, StructuralModelAnalysisBridge.GetFrameCount());
                Assert.Equal(new[] { 0.0, 0.0, 4.0, 0.0, 4.0, 3.0, 0.0, 6.0, 4.0, 6.0, 4.0, 9.0 }, JointXY());

                // A right click ends the paste.
                var right = new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0);
                Raise(box, "OnMouseDown", right);
                Raise(box, "OnMouseUp", right);
                // IsActive being false shows that the right click took the copy and paste out of
                // its active state.
                Assert.False(MIBEZO.Classes.StructuralCopyPaste.IsActive);
            }
            Myglobals.theApplicationData = dataFolder;
        }

        [Fact]
        public void SelectAllTakesCablesToo()
        {
            using (var main = NewProject())
            {
                DrawTwoFrames(main);
                var api = new AMSAPI(main);
                api.EnsureCableSection("CS-T", 1e-3, 1.6e11, 100, 0.04);
                // The cable joins joint 1 at (0,0) to joint 3 at (4,3), both made by
                // DrawTwoFrames.
                api.AddCable(1, 3, "CS-T");
                Menu(main, "Select", "Select All");
                // Select All marks both the cable and the frames, and Clear Selection then clears
                // the cable too.
                Assert.True(CableUi.IsSelected(1));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(1));
                Menu(main, "Select", "Clear Selection");
                Assert.False(CableUi.IsSelected(1));
            }
        }

        /// <summary>The 3D tab the main window opens beside the plan.</summary>
        static ViewportControl Opening3DTab()
        {
            // Takes the first viewport whose session kind is View3D; the ?. operator skips
            // viewports with no session. First throws if there is no such viewport.
            return DocumentViewService.SplitHost.AllViewports().First(v => v.Session?.Kind == ViewKind.View3D);
        }

        /// <summary>A pixel of the 3D tab's view cube that shows the face, as the cube is drawn now.</summary>
        static System.Drawing.Point CubePoint(ViewportControl tab, View3DViewCube.Face face)
        {
            // Scans the cube's bounds row by row and returns the first pixel that TryResolveClick
            // maps to the wanted face. Pixels inside GetRebuildRect are skipped. The result
            // depends on valDX and valDY, the cube's current angles.
            int w = tab.OverlayBox.ClientSize.Width, h = tab.OverlayBox.ClientSize.Height;
            System.Drawing.Rectangle cube = View3DViewCube.GetBounds(w, h);
            for (int y = cube.Top; y < cube.Bottom; y++)
                for (int x = cube.Left; x < cube.Right; x++)
                    if (View3DViewCube.TryResolveClick(x, y, w, h, Myglobals.valDX, Myglobals.valDY, out _, out _, out var shown) && shown == face
                        && !View3DViewCube.GetRebuildRect(cube).Contains(x, y))
                        return new System.Drawing.Point(x, y);
            // Thrown when no pixel in the bounds resolves to the wanted face at the current
            // angles.
            throw new InvalidOperationException("the cube shows no " + face);
        }

        /// <summary>Holds Shift down or lets it go, in the keyboard state Mono reports as ModifierKeys.</summary>
        static void HoldShift(bool down)
        {
            // Reads the private keyboard object of Mono's X11 WinForms driver by reflection, so
            // this helper depends on that driver being the one in use.
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var keys = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // The high bit 0x80 marks the key as down; 0 marks it as up.
            keys[(int)Keys.ShiftKey] = (byte)(down ? 0x80 : 0);
        }

        static void MiddleDrag(ViewportControl tab, int x0, int y0, int x1, int y1)
        {
            // A middle-button press, one move with click count 0, and a release together form a
            // single drag.
            Raise(tab.OverlayBox, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, x0, y0, 0));
            Raise(tab.OverlayBox, "OnMouseMove", new MouseEventArgs(MouseButtons.Middle, 0, x1, y1, 0));
            Raise(tab.OverlayBox, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, x1, y1, 0));
        }

        /// <summary>
        /// A new model's 3D tab shows the default corner view; a click on its cube's FRONT face
        /// turns it to the front and keeps the selection; Shift + middle drag turns it, a plain
        /// middle drag pans it.
        /// </summary>
        [Fact]
        public void The3DTabOpensOnACornerAndItsCubeAndShiftMiddleDragTurnIt()
        {
            using (var main = NewProject())
            {
                ViewportControl tab = Opening3DTab();
                // A new model's tab opens at a yaw of 35 and a pitch of 50.
                Assert.Equal(new[] { 35.0, 50.0 }, new[] { tab.Session.OrbitYaw, tab.Session.OrbitPitch });
                DrawTwoFrames(main);
                // Frame 1 is selected by hand so the test can check that the cube click keeps the
                // selection.
                StructuralModelAnalysisBridge.SetFrameSelected(1, 1);

                System.Drawing.Point front = CubePoint(tab, View3DViewCube.Face.Front);
                var click = new MouseEventArgs(MouseButtons.Left, 1, front.X, front.Y, 0);
                Raise(tab.OverlayBox, "OnMouseDown", click);
                Raise(tab.OverlayBox, "OnMouseUp", click);
                // The cube click starts an animated turn. Messages are pumped, with Check called
                // on each pass, until the turn ends.
                while (View3DCubeTransition.IsRunning)
                {
                    Check();
                    Application.DoEvents();
                }
                // The FRONT face sets the yaw to 0 and the pitch to 90.
                Assert.Equal(new[] { 0.0, 90.0 }, new[] { tab.Session.OrbitYaw, tab.Session.OrbitPitch });
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(1));

                // 0.4 degrees a pixel: 50 px right turns the heading by 20, 20 px up tilts by 8.
                HoldShift(true);
                // finally releases Shift even if the drag throws, so later code does not see the
                // key held.
                try { MiddleDrag(tab, 200, 300, 250, 280); }
                finally { HoldShift(false); }
                // The drag from (200,300) to (250,280) starts from the front view's 0 and 90,
                // giving 20 and 98. The values are rounded to 6 places to drop floating error.
                Assert.Equal(new[] { 20.0, 98.0 }, new[] { Myglobals.valDX, Myglobals.valDY }.Select(a => Math.Round(a, 6)));
                Assert.Equal(0, Myglobals.Rotate3DVeiw);
                int startX = Myglobals.startX3d;
                // The same drag without Shift moves 50 px left. It leaves the angles as they were
                // and lowers startX3d by exactly 50.
                MiddleDrag(tab, 200, 300, 150, 300);
                Assert.Equal(new[] { 20.0, 98.0 }, new[] { Myglobals.valDX, Myglobals.valDY }.Select(a => Math.Round(a, 6)));
                Assert.Equal(startX - 50, Myglobals.startX3d);
            }
        }

        /// <summary>
        /// View > Fit to Model keeps the 3D tab of an empty model as it is, and brings a zoomed-out
        /// model back to what the tab's middle double-click fits.
        /// </summary>
        [Fact]
        public void FitToModelFitsTheZoomedOut3DTab()
        {
            using (var main = NewProject())
            {
                ViewportControl tab = Opening3DTab();
                // Zoom and the integer origin are read together as doubles, so camera states can
                // be compared as arrays.
                Func<double[]> camera = () => new[] { Myglobals.Zoom3d, Myglobals.startX3d, Myglobals.startY3d };
                double[] empty = camera();
                // With an empty model, Fit to Model leaves zoom and origin unchanged.
                Menu(main, "View", "Fit to Model");
                Assert.Equal(empty, camera());

                DrawTwoFrames(main);
                // A middle double-click fits the drawn frames, and its camera becomes the
                // reference.
                Raise(tab.OverlayBox, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Middle, 2, 100, 100, 0));
                double[] fit = camera();
                // A wheel delta of -360 zooms and the drag pans, so the camera moves away from the
                // fitted one.
                main.DocumentView_View3DMouseWheel(tab.OverlayBox, new MouseEventArgs(MouseButtons.None, 0, 20, 20, -360));
                MiddleDrag(tab, 200, 300, 120, 380);
                Assert.NotEqual(fit, camera());
                Menu(main, "View", "Fit to Model");
                // Fit to Model must restore exactly the double-click's zoom and origin.
                Assert.Equal(fit, camera());
            }
        }

        /// <summary>
        /// A 4 by 3 m wall 0.2 thick with a 2.4 by 1.5 m opening, as the Rendered 3D View builds
        /// it: its faces, the opening's sides among them, all face out of the wall, so together
        /// they enclose its (12 - 3.6) x 0.2 of concrete.
        /// </summary>
        [Fact]
        public void AWallWithAnOpeningIsBuiltFacingOutOfItsMaterial()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                // Wall section 1 is given a thickness of 0.2, and the shell below uses section 1.
                MIBEZO.Classes.StructuralWall section = WallStoreAccess.EnsureWall(1);
                section.Name = "W20-V"; section.Thickness = 0.2;
                // Four joints in the x-z plane at y = 0 mark the corners of a 4 m by 3 m wall.
                int a = api.AddJoint(0, 0, 0, 0.01, false), b = api.AddJoint(4, 0, 0, 0.01, false);
                int c = api.AddJoint(4, 0, 3, 0.01, false), d = api.AddJoint(0, 0, 3, 0.01, false);
                int wall = api.AddShell(new[] { a, b, c, d }, ShellKind.Wall, 1);
                string error;
                Assert.True(WallOpeningStore.TryAdd(wall, 0.25, 0.2, 0.75, 0.8, out error), error);
                // finally clears the opening store so the opening does not reach other tests.
                try
                {
                    var mesh = new MIBEZO.OpenGL.Enhanced.EnhancedArchMesh();
                    // EmitOne adds the faces of one wall solid to the mesh.
                    MIBEZO.OpenGL.Enhanced.EnhancedShearWallSolidBuilder.EmitOne(mesh, wall);
                    // For a closed mesh, the signed volume is positive only when the faces point
                    // outward. (12 - 3.6) x 0.2 = 1.68, checked to 4 decimal places; faces
                    // pointing inward would give -1.68.
                    Assert.Equal(1.68, mesh.SignedVolume, 4);
                }
                finally { WallOpeningStore.Clear(); }
            }
        }

        [Fact]
        public void CameraModeOfTheRendered3DViewPutsThePointerBackOnTheViewCentre()
        {
            using (var main = NewProject())
            {
                ViewportControl vp = main.ActivateOrOpenView3DRendered();
                Application.DoEvents();
                RenderForm rf = vp.Controls.OfType<RenderForm>().Single();
                var box = (PictureBox)typeof(RenderForm).GetField("pictureBox1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rf);
                // The cursor starts near the box's corner, away from the centre, so CenterMouse
                // must actually move it.
                Cursor.Position = box.PointToScreen(new System.Drawing.Point(3, 3));
                rf.CenterMouse();
                Application.DoEvents();
                // MainClass.mouseX and mouseY are client coordinates in the box. Converted to
                // screen coordinates, they must equal the cursor's new position.
                Assert.Equal(box.PointToScreen(new System.Drawing.Point(MainClass.mouseX, MainClass.mouseY)), Cursor.Position);
            }
        }
    }
}
