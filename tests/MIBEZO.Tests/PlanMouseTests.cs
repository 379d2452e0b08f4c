/*
 * Tests drive the main window's plan view with simulated mouse events. They cover the Draw menu's
 * structural and graphics tools, click and window selection, dragging a slab opening's corner, the
 * overlay painted while drawing and selecting, and move, copy and paste. PlanClick presses at one
 * world point and releases at another, or at the same point for a plain click. Clicks chains it
 * over (x, y) pairs. Most tests start from ProjectAtLevel3 and leave each tool through Select Tool
 * before counting model items. OverlayAt paints a small patch of the plan into a bitmap so colours
 * can be read.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.PlanView;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Drawing, selecting, moving and copying with the mouse on the main window's plan view.</summary>
    public class PlanMouseTests
    {
        /// <summary>A click (or with <paramref name="drag"/> a drag to the second point) on the plan at world points.</summary>
        internal static void PlanClick(MainForm main, double x, double y, MouseButtons button = MouseButtons.Left, Control host = null, double toX = double.NaN, double toY = double.NaN)
        {
            // The zoom must be set before WorldToScreen so the pixel positions use 50 pixels a
            // metre.
            Myglobals.Zoom2d = 50;
            int sx, sy, ex, ey;
            PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            // A NaN target, the default, makes the end point the start point, so the call is a
            // plain click.
            PlanSelectionRect.WorldToScreen(double.IsNaN(toX) ? x : toX, double.IsNaN(toY) ? y : toY, out ex, out ey);
            main.DocumentView_PlanMouseMove(host, new MouseEventArgs(button, 1, sx, sy, 0));
            main.DocumentView_PlanMouseDown(host, new MouseEventArgs(button, 1, sx, sy, 0));
            // The move with the button held lets the view see a drag. For a plain click it repeats
            // the start pixel.
            main.DocumentView_PlanMouseMove(host, new MouseEventArgs(button, 1, ex, ey, 0));
            main.DocumentView_PlanMouseUp(host, new MouseEventArgs(button, 1, ex, ey, 0));
        }

        internal static void Clicks(MainForm main, params double[] xy)
        {
            // Values are read in pairs. An odd last value is ignored, and an empty list clicks
            // nothing.
            for (int i = 0; i + 1 < xy.Length; i += 2) PlanClick(main, xy[i], xy[i + 1]);
        }

        /// <summary>A new project whose plan shows the level 3.0 above the base.</summary>
        internal static MainForm ProjectAtLevel3()
        {
            var main = NewProject();
            string error;
            // Story 1 is added at height 3.0. Story Up from story 1 then shows story 2, which is
            // the 3.0 level here.
            Assert.True(main.AddStory(new StoryDefinition("Story1", 3.0), out error), error);
            Myglobals.SelectedStory = 1;
            Menu(main, "View", "Story Up");
            return main;
        }

        /// <summary>A square of four beams (0,0)-(4,4) on the shown level.</summary>
        static void DrawSquare(MainForm main)
        {
            Menu(main, "Draw", "Draw Beam/Column");
            // The fifth point returns to (0, 0), giving four beams round the 4 x 4 square.
            Clicks(main, 0, 0, 4, 0, 4, 4, 0, 4, 0, 0);
            Menu(main, "Select", "Select Tool");
        }

        /// <summary>The square, a floor on it and Draw Slab Opening armed.</summary>
        static void FloorOnTheSquareAndTheSlabOpeningTool(MainForm main)
        {
            DrawSquare(main);
            Menu(main, "Draw", "Quick Draw Floor");
            // One click inside the square puts a floor on it. The slab opening tool needs that
            // floor.
            Clicks(main, 2, 2);
            Menu(main, "Draw", "Draw Slab Opening");
        }

        [Fact]
        public void StructuralDrawItemsAddTheirElementsFromPlanClicks()
        {
            using (var main = ProjectAtLevel3())
            {
                var api = new AMSAPI(main);
                // The cable section is defined first so the Draw Cable job has one to use.
                api.EnsureCableSection("CS-T", 1e-3, 1.6e11, 100, 0.04);
                DrawSquare(main);
                Assert.Equal(4, api.FrameCount);
                Menu(main, "Draw", "Draw Architectural Wall");
                // A wall along y = 8 from x = 0 to x = 8 hosts the door at (2, 8) and the window
                // at (6, 8).
                Clicks(main, 0, 8, 8, 8);
                Menu(main, "Select", "Select Tool");

                // Each job holds a Draw menu caption, its plan clicks and a counter that must
                // grow. Stairs and railing end with a right click on their last point. The pile
                // foundation is counted through the shell count.
                var jobs = new (string item, Action clicks, Func<int> count)[]
                {
                    ("Quick Draw Columns", () => Clicks(main, 0, 0, 4, 0), () => api.FrameCount),
                    ("Quick Draw Floor", () => Clicks(main, 2, 2), () => api.GetShellList().Count),
                    ("Draw Slab Opening", () => Clicks(main, 1, 1, 2, 1, 2, 2, 1, 1), () => SlabOpeningStore.Items.Count),
                    ("Draw Door", () => Clicks(main, 2, 8), () => ShellArchDoor.Number),
                    ("Draw Window", () => Clicks(main, 6, 8), () => ShellArchWindow.Number),
                    ("Draw Stairs", () => { Clicks(main, 10, 0, 14, 0); PlanClick(main, 14, 0, MouseButtons.Right); }, () => Stair.Number),
                    ("Draw Railing", () => { Clicks(main, 10, 4, 14, 4); PlanClick(main, 14, 4, MouseButtons.Right); }, () => Railing.Number),
                    ("Draw Pile Foundation", () => Clicks(main, 20, 20, 30, 20), StructuralModelAnalysisBridge.GetShellCount),
                    ("Draw Link", () => Clicks(main, 0, 0, 4, 4), () => LinkElementStoreAccess.Count),
                    ("Draw Cable", () => Clicks(main, 4, 0, 0, 4, 0, 0, 4, 4), () => CableStore.All().Count),
                };
                // The jobs run in order on one model. The slab opening, for one, is drawn inside
                // the floor that the previous job made.
                foreach (var job in jobs)
                {
                    int before = job.count();
                    Menu(main, "Draw", job.item);
                    job.clicks();
                    Menu(main, "Select", "Select Tool");
                    Assert.True(job.count() > before, job.item + " added nothing");
                }
                // The quick columns stand from the level below (0) up to the clicked point.
                Assert.Equal(new[] { 0.0, 3.0 }, api.GetJointList().Where(j => j.X == 4 && j.Y == 0).Select(j => j.Z).OrderBy(z => z).ToArray());
                // The add-in API's CleanModel takes the cables, links and openings with the geometry.
                api.CleanModel();
                Assert.Equal(0, CableStore.All().Count + LinkElementStoreAccess.Count + SlabOpeningStore.Items.Count);
            }
        }

        /// <summary>A project holding two stair sections, none chosen for drawing: Draw Stairs takes the first.</summary>
        [Fact]
        public void DrawStairsTakesTheFirstStairSectionWhenNoneIsChosen()
        {
            using (var main = ProjectAtLevel3())
            {
                StairSectionStoreAccess.Ensure(1).LABEL = "ST-1";
                StairSectionStoreAccess.Ensure(2).LABEL = "ST-2";
                StairSection.Number = 2;
                StairSection.SelectedToDraw = 0;
                Menu(main, "Draw", "Draw Stairs");
                Clicks(main, 10, 0, 14, 0);
                PlanClick(main, 14, 0, MouseButtons.Right);
                Menu(main, "Select", "Select Tool");
                // The newest stair has index Stair.Number. Its section is 1, the first of the two.
                Assert.Equal(1, main.StairElement[Stair.Number].Section);
            }
        }

        [Fact]
        public void GraphicsItemsAddPlanGraphicsFromPlanClicks()
        {
            using (var main = NewProject())
            {
                // The Text tool puts a panel with a text box on the host it receives, so a
                // PictureBox is passed for that job only.
                var host = new PictureBox();
                var jobs = new (string item, Action clicks, Func<int> count)[]
                {
                    ("Line", () => Clicks(main, 0, 0, 2, 0), () => Myglobals.LineObjectNumber),
                    ("Polyline", () => { Clicks(main, 0, 1, 2, 1, 2, 3); PlanClick(main, 2, 3, MouseButtons.Right); }, () => Myglobals.LineObjectNumber),
                    ("Rectangle", () => Clicks(main, 0, 0, 2, 1), () => Myglobals.LineObjectNumber),
                    ("Circle", () => Clicks(main, 5, 5, 6, 5), () => Myglobals.CircleObjectNumber),
                    ("Arc", () => Clicks(main, 5, 5, 6, 5, 5, 6), () => Myglobals.ArchObjectNumber),
                    ("Polygon", () => Clicks(main, 8, 8, 9, 8), () => Myglobals.LineObjectNumber),
                    ("Dimension", () => Clicks(main, 0, -1, 4, -1), () => Myglobals.DimensionObjectNumber),
                    ("Text", () =>
                    {
                        // The first click opens the text box and the second, at the same point
                        // after typing, places the text.
                        PlanClick(main, 1, 1, MouseButtons.Left, host);
                        host.Controls.OfType<Panel>().Single().Controls.OfType<TextBox>().First().Text = "A";
                        PlanClick(main, 1, 1, MouseButtons.Left, host);
                    }, () => Myglobals.TextObjectNumber),
                };
                // Line, Polyline, Rectangle and Polygon all raise LineObjectNumber. Each job only
                // has to raise its count above the value before it.
                foreach (var job in jobs)
                {
                    int before = job.count();
                    Menu(main, "Draw", "Graphics", job.item);
                    job.clicks();
                    Menu(main, "Select", "Select Tool");
                    Assert.True(job.count() > before, job.item + " added nothing");
                }
                // The 1 m circle of the arc: centre (5, 5), from 0° a quarter turn.
                var arc = main.ArchObject[Myglobals.ArchObjectNumber];
                // The arc has centre (5, 5) and first point (6, 5), so radius 1 and diameter 2,
                // starting at 0°. The third point (5, 6) lies straight above the centre, giving
                // 90°.
                Assert.Equal(new[] { 2.0, 0.0, 90.0 }, new[] { arc.Diameter, arc.Angle1, arc.Angle2 }.Select(v => Math.Round(v, 6)));
                // The circle from centre (5, 5) through (6, 5) also has diameter 2.
                Assert.Equal(2.0, main.CircleObject[1].Diameter, 6);
            }
        }

        [Fact]
        public void ClickAndWindowSelectFramesShellsLinksAndCables()
        {
            using (var main = ProjectAtLevel3())
            {
                new AMSAPI(main).EnsureCableSection("CS-T", 1e-3, 1.6e11, 100, 0.04);
                DrawSquare(main);
                Menu(main, "Draw", "Quick Draw Floor");
                Clicks(main, 2, 2);
                Menu(main, "Draw", "Draw Link");
                // The link lies on one diagonal of the square and the cable on the other.
                Clicks(main, 0, 0, 4, 4);
                Menu(main, "Draw", "Draw Cable");
                Clicks(main, 4, 0, 0, 4);
                Menu(main, "Select", "Select Tool");

                // A click on the middle of the bottom beam selects that beam only.
                PlanClick(main, 2, 0);
                // Frame 1 is the first beam drawn, (0, 0)–(4, 0), which the click at (2, 0) lies
                // on.
                Assert.Equal(new[] { 1 }, Enumerable.Range(1, 4).Where(f => StructuralModelAnalysisBridge.GetFrameSelected(f) == 1));
                // A click inside the slab away from the diagonals selects the slab.
                PlanClick(main, 3.5, 2);
                // The point (3.5, 2) is about 1.06 m from each diagonal and 0.5 m from the right
                // beam. The new click also drops the earlier beam selection.
                Assert.Equal(1, StructuralModelAnalysisBridge.GetShellSelected(1));
                Assert.Equal(0, StructuralModelAnalysisBridge.GetFrameSelected(1));
                // The point (1, 1) lies on the link's diagonal.
                PlanClick(main, 1, 1);
                Assert.True(LinkElementStoreAccess.TryGet(1, out var link) && link.Selected == 1);

                // A window (left to right) round the square takes every joint, beam, slab, link and cable.
                PlanClick(main, -1, 5, MouseButtons.Left, null, 5, -1);
                Assert.All(Enumerable.Range(1, 4), f => Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(f)));
                Assert.All(Enumerable.Range(1, 4), j => Assert.Equal(1, StructuralModelAnalysisBridge.GetSelected(j)));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetShellSelected(1));
                Assert.True(LinkElementStoreAccess.TryGet(1, out link) && link.Selected == 1);
                Assert.True(CableUi.IsSelected(1));
            }
        }

        [Fact]
        public void AWindowDragSelectsTheSlabOpeningInsideItAndAnEmptyClickClearsIt()
        {
            using (var main = ProjectAtLevel3())
            {
                FloorOnTheSquareAndTheSlabOpeningTool(main);
                Clicks(main, 1, 1, 1.5, 1, 1.5, 1.5, 1, 1.5, 1, 1);
                // Two 0.5 m square openings: one from 1 to 1.5, the other from 2.5 to 3.
                Clicks(main, 2.5, 2.5, 3, 2.5, 3, 3, 2.5, 3, 2.5, 2.5);
                Menu(main, "Select", "Select Tool");

                // A window (left to right) round the first opening only.
                PlanClick(main, 0.8, 1.7, MouseButtons.Left, null, 1.7, 0.8);
                Assert.Equal(new[] { true, false }, SlabOpeningStore.Items.Select(o => o.Selected));
                // (10, 10) lies outside the floor and every element.
                PlanClick(main, 10, 10);
                Assert.False(SlabOpeningStore.HasSelection());
            }
        }

        /// <summary>
        /// A corner triangle reaches all four edges of the floor but covers only half of it: drawn,
        /// or made by dragging a corner of a smaller one, it is kept and not refused as covering the whole slab.
        /// </summary>
        [Fact]
        public void ASlabOpeningTriangleOverHalfTheFloorIsNotTakenForTheWholeSlab()
        {
            using (var main = ProjectAtLevel3())
            {
                FloorOnTheSquareAndTheSlabOpeningTool(main);
                // A null result means no message box appeared. Each triangle is closed by clicking
                // its first corner again.
                Assert.Null(AnswerMessageBox(() => Clicks(main, 0, 0, 4, 0, 0, 4, 0, 0)));
                Assert.Null(AnswerMessageBox(() => Clicks(main, 4, 4, 4, 0, 0.5, 4, 4, 4)));
                Assert.Equal(2, SlabOpeningStore.Items.Count);

                // The second triangle's corner (0.5,4) dragged to the floor's corner (0,4).
                Menu(main, "Select", "Select Tool");
                // The window from (0.3, 4.2) to (4.2, -0.2) encloses the second triangle, which
                // runs from x 0.5 to 4, but not the first, whose corner is at x = 0.
                PlanClick(main, 0.3, 4.2, MouseButtons.Left, null, 4.2, -0.2);
                Assert.Equal(new[] { false, true }, SlabOpeningStore.Items.Select(o => o.Selected));
                int sx, sy;
                PlanSelectionRect.WorldToScreen(0.5, 4, out sx, out sy);
                Assert.Null(AnswerMessageBox(() =>
                {
                    // A press on the corner (0.5, 4), a held move to (0, 4) and a release there
                    // drag that one corner.
                    main.DocumentView_PlanMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0));
                    PlanMove(main, 0, 4, MouseButtons.Left);
                    PlanSelectionRect.WorldToScreen(0, 4, out sx, out sy);
                    main.DocumentView_PlanMouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0));
                }));
                var moved = SlabOpeningStore.Items[1];
                // The triangle now reaches x 0 to 4 and y 0 to 4, so its U and V bounds run from 0
                // to 1 over the whole floor and it is kept.
                Assert.True(moved.U0 < 1e-4 && moved.V0 < 1e-4 && moved.U1 > 0.9999 && moved.V1 > 0.9999, moved.U0 + " " + moved.V0 + " " + moved.U1 + " " + moved.V1);
            }
        }

        /// <summary>The colour the plan's overlay paint leaves at a world point (white where it draws nothing).</summary>
        static Color OverlayAt(MainForm main, double x, double y)
        {
            int sx, sy;
            PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            // A 9 x 9 bitmap is translated so the world point falls on pixel (4, 4), and the clip
            // rectangle is the same 9 x 9 patch in screen pixels.
            using (var bmp = new Bitmap(9, 9))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.TranslateTransform(4 - sx, 4 - sy);
                main.DocumentView_PlanPaint(null, new PaintEventArgs(g, new Rectangle(sx - 4, sy - 4, 9, 9)));
                // The darkest pixel about the point, so a line a pixel off still counts.
                Color dark = Color.White;
                // Only the centre 5 x 5 pixels are scanned. Brightness is the HSL lightness, so
                // white (1) is returned when nothing darker was painted.
                for (int i = 2; i <= 6; i++)
                    for (int j = 2; j <= 6; j++)
                        if (bmp.GetPixel(i, j).GetBrightness() < dark.GetBrightness()) dark = bmp.GetPixel(i, j);
                return dark;
            }
        }

        static void PlanMove(MainForm main, double x, double y, MouseButtons button = MouseButtons.None)
        {
            int sx, sy;
            PlanSelectionRect.WorldToScreen(x, y, out sx, out sy);
            // The click count is 0 and the button defaults to None, so this is a hover. Passing
            // Left makes it a drag step.
            main.DocumentView_PlanMouseMove(null, new MouseEventArgs(button, 0, sx, sy, 0));
        }

        [Fact]
        public void TheSlabOpeningBeingDrawnAndTheSelectedOneShowOnThePlanOverlay()
        {
            using (var main = ProjectAtLevel3())
            {
                FloorOnTheSquareAndTheSlabOpeningTool(main);
                // Three corners are placed, (1, 1), (3, 1) and (3, 3), and the outline is left
                // open.
                Clicks(main, 1, 1, 3, 1, 3, 3);
                // The corners placed and the line to the pointer, blue; green over the first corner.
                PlanMove(main, 1, 3);
                // With the pointer at (1, 3), the point (2, 3) lies on the line from the last
                // corner to the pointer, and (3, 2) lies on the placed side (3, 1)–(3, 3).
                Color toPointer = OverlayAt(main, 2, 3), side = OverlayAt(main, 3, 2);
                Assert.True(toPointer.B > 200 && toPointer.R < 150 && side.B > 200 && side.R < 150, toPointer + " " + side);
                // Hovering over the first corner, (1, 1), turns the outline green.
                PlanMove(main, 1, 1);
                side = OverlayAt(main, 3, 2);
                Assert.True(side.G > side.B && side.G > side.R, side.ToString());
                Clicks(main, 1, 1);
                Assert.Single(SlabOpeningStore.Items);
                // Once closed, the unselected opening leaves nothing on the overlay at (3, 2).
                Assert.Equal(Color.White.ToArgb(), OverlayAt(main, 3, 2).ToArgb());

                // A window round it shows it selected; its corner (3,1) dragged to (3.5,1) shows the moving edge.
                Menu(main, "Select", "Select Tool");
                PlanClick(main, 0.8, 3.2, MouseButtons.Left, null, 3.2, 0.8);
                Color edge = OverlayAt(main, 3, 2);
                // The selected opening's side is drawn in a colour with high red, middling green
                // and low blue.
                Assert.True(edge.R > 200 && edge.G > 120 && edge.B < 100, edge.ToString());
                int sx, sy;
                PlanSelectionRect.WorldToScreen(3, 1, out sx, out sy);
                main.DocumentView_PlanMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0));
                // Moving the corner (3, 1) to (3.5, 1) makes the side run to (3, 3), which at y =
                // 2 is at x = 3.5 - 0.5 / 2 = 3.25.
                PlanMove(main, 3.5, 1, MouseButtons.Left);
                edge = OverlayAt(main, 3.25, 2);
                Assert.True(edge.R > 200 && edge.G > 120 && edge.B < 100, edge.ToString());
                PlanSelectionRect.WorldToScreen(3.5, 1, out sx, out sy);
                main.DocumentView_PlanMouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, sx, sy, 0));
                // After release the opening stays selected, so the same colour is still shown at
                // the new side.
                Assert.Equal(edge.ToArgb(), OverlayAt(main, 3.25, 2).ToArgb());
                Menu(main, "Select", "Clear Selection");
                Assert.Equal(Color.White.ToArgb(), OverlayAt(main, 3.25, 2).ToArgb());
            }
        }

        [Fact]
        public void MoveAndCopyPasteTwoFramesOnThePlan()
        {
            using (var main = NewProject())
            {
                // The copy goes to the Blocks folder of the data folder; this test gives it one of its own.
                string data = Myglobals.theApplicationData;
                // The data folder is taken from the AMS_APPDATA variable and set back at the end
                // of the test.
                Myglobals.theApplicationData = Environment.GetEnvironmentVariable("AMS_APPDATA");
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Myglobals.theApplicationData, "Blocks"));
                var api = new AMSAPI(main);
                Menu(main, "Draw", "Draw Beam/Column");
                // Two beams, (0, 0)–(4, 0)–(4, 4), with three joints.
                Clicks(main, 0, 0, 4, 0, 4, 4);
                Menu(main, "Select", "Select Tool");
                PlanClick(main, -1, 5, MouseButtons.Left, null, 5, -1);

                // Move by base (0, 0) → (1, 2).
                Menu(main, "Edit", "Move");
                Clicks(main, 0, 0, 1, 2);
                // Moving by (1, 2) takes (0, 0), (4, 0) and (4, 4) to (1, 2), (5, 2) and (5, 6).
                // The strings are sorted to compare.
                Assert.Equal(new[] { "1,2", "5,2", "5,6" }, api.GetJointList().Select(j => j.X + "," + j.Y).OrderBy(s => s));

                // Copy with base (1, 2), paste at (11, 2): two more frames 10 m over.
                PlanClick(main, 0, 7, MouseButtons.Left, null, 6, 1);
                Menu(main, "Edit", "Copy");
                Clicks(main, 1, 2);
                Menu(main, "Edit", "Paste");
                // Base (1, 2) pasted at (11, 2) shifts the copy by (10, 0), so the joint (5, 6)
                // reappears at (15, 6).
                Clicks(main, 11, 2);
                Menu(main, "Select", "Select Tool");
                Assert.Equal(4, api.FrameCount);
                Assert.Contains(api.GetJointList(), j => Math.Abs(j.X - 15) < 1e-6 && Math.Abs(j.Y - 6) < 1e-6);
                Myglobals.theApplicationData = data;
            }
        }
    }
}
