/*
 * Tests Rotate, Mirror, Scale, Replicate and the block commands by building a selection, filling
 * each command's draft object through MenuDialog and then clicking the base point on the plan or
 * an elevation. Most tests select a graphics line drawn with Draw > Graphics > Line and compare
 * all lines through Lines. The block tests build frames and redirect Myglobals.theApplicationData
 * to the folder named by AMS_APPDATA, so that blocks are saved there. They restore the old value
 * when the test finishes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Edit > Rotate, Mirror, Scale, Replicate, Save Block and Insert Block on the main window's plan and elevation.</summary>
    public class EditTransformTests
    {
        /// <summary>A plan graphics line drawn with Draw > Graphics > Line and selected by a click on its middle.</summary>
        static LineObjects SelectedLine(MainForm main, double x1, double y1, double x2, double y2)
        {
            Menu(main, "Draw", "Graphics", "Line");
            PlanMouseTests.Clicks(main, x1, y1, x2, y2);
            Menu(main, "Select", "Select Tool");
            PlanMouseTests.PlanClick(main, (x1 + x2) / 2, (y1 + y2) / 2);
            // The new line is the last one, at index LineObjectNumber. The click at its midpoint
            // must leave it selected.
            var line = main.LineObject[Myglobals.LineObjectNumber];
            Assert.Equal(1, line.Selected);
            return line;
        }

        /// <summary>The plan lines as (x1, y1, x2, y2), rounded to 1e-6.</summary>
        static double[][] Lines(MainForm main)
        {
            // LineObject is read from index 1 to LineObjectNumber. Adding 0.0 turns a rounded -0
            // into +0.
            return Enumerable.Range(1, Myglobals.LineObjectNumber).Select(i => main.LineObject[i])
                .Select(l => new[] { l.X1Real, l.Y1Real, l.X2Real, l.Y2Real }.Select(v => Math.Round(v, 6) + 0.0).ToArray()).ToArray();
        }

        [Fact]
        public void RotateTurnsTheSelectionAboutTheClickedPointAndAddsTheCopies()
        {
            using (var main = NewProject())
            {
                SelectedLine(main, 0, 0, 2, 0);
                // The flag is cleared so the final assertion shows that the rotation itself set
                // it.
                Myglobals.TheFileIsChanged = 0;
                // 90° about (0, 0), 2 in all with the original moved: it goes to 90°, a copy to 180°.
                MenuDialog<MainForm.RotateDraft>(main, d => { d.Angle = 90; d.Copies = 2; d.DeleteOriginal = true; }, true, "Edit", "Rotate");
                // RotateElements stays 1 while the command waits for its centre point, and the
                // click resets it to 0.
                Assert.Equal(1, Myglobals.RotateElements);
                PlanMouseTests.PlanClick(main, 0, 0);

                // (2, 0) turned 90° about the origin goes to (0, 2), and the copy at 180° goes to
                // (-2, 0). DeleteOriginal leaves only these two lines.
                Assert.Equal(new[] { new[] { 0.0, 0, 0, 2 }, new[] { 0.0, 0, -2, 0 } }, Lines(main));
                Assert.Equal(0, Myglobals.RotateElements);
                Assert.Equal(1, Myglobals.TheFileIsChanged);
            }
        }

        [Fact]
        public void RotateWithNothingSelectedChangesNothing()
        {
            using (var main = NewProject())
            {
                // The selection is cleared, so Rotate finds nothing to turn or copy even with 3
                // copies.
                SelectedLine(main, 0, 0, 2, 0).Selected = 0;
                MenuDialog<MainForm.RotateDraft>(main, d => d.Copies = 3, true, "Edit", "Rotate");
                PlanMouseTests.PlanClick(main, 0, 0);

                Assert.Equal(new[] { new[] { 0.0, 0, 2, 0 } }, Lines(main));
            }
        }

        [Fact]
        public void RotateOnAnElevationTurnsTheSelectionInItsPlane()
        {
            using (var main = NewProject())
            {
                GridElevationTests.DefineGrids(main);
                Menu(main, "View", "New Elevation View");
                // The elevation's own zoom, which its view keeps.
                Myglobals.Zoomelev = 50;
                MIBEZO.Classes.ViewHosting.DocumentViewService.LastActivated.Session.CaptureFromMyglobals();
                // A line on grid A (x = 0) from (0, 1, 0) to (0, 3, 0), selected.
                Myglobals.LineObjectNumberE = 1;
                // X and Z are left at 0, which puts the line on grid A at ground level.
                // AtElevation ties it to the elevation currently shown.
                main.LineObjectE[1] = new LineObjectsE { Y1Real = 1, Y2Real = 3, AtElevation = Myglobals.SelectedelevN, Selected = 1, Color = "Black", Width = 1, Style = 1 };
                // The redraw fills X12d and Y12d, the drawn position of the first end, which the
                // click below uses.
                main.RefreshView();
                MenuDialog<MainForm.RotateDraft>(main, d => { d.Angle = 90; d.Copies = 1; d.DeleteOriginal = true; }, true, "Edit", "Rotate");
                // A click on the line's end (0, 1, 0) where it is drawn.
                var drawn = main.LineObjectE[1];
                main.DocumentView_ElevMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(drawn.X12d), (int)Math.Round(drawn.Y12d), 0));

                // Along the grid (+Y) turned a quarter counterclockwise is up: (0, 3, 0) goes to (0, 1, 2).
                var l = main.LineObjectE[1];
                Assert.Equal(new[] { 0.0, 1, 0, 0, 1, 2 }, new[] { l.X1Real, l.Y1Real, l.Z1Real, l.X2Real, l.Y2Real, l.Z2Real }.Select(v => Math.Round(v, 4) + 0.0));
                // One copy with the original deleted keeps a single elevation line.
                Assert.Equal(1, Myglobals.LineObjectNumberE);
            }
        }

        [Fact]
        public void MirrorCopiesTheSelectionAcrossTheTwoClickedPoints()
        {
            using (var main = NewProject())
            {
                SelectedLine(main, 1, 0, 3, 1);
                MenuDialog<MainForm.MirrorDraft>(main, d => d.DeleteOriginal = false, true, "Edit", "Mirror");
                // The line x = 5: (1, 0) goes to (9, 0) and (3, 1) to (7, 1).
                PlanMouseTests.Clicks(main, 5, 0, 5, 4);

                Assert.Equal(new[] { new[] { 1.0, 0, 3, 1 }, new[] { 9.0, 0, 7, 1 } }, Lines(main));
            }
        }

        [Fact]
        public void ScaleScalesTheSelectionAboutTheClickedPoint()
        {
            using (var main = NewProject())
            {
                SelectedLine(main, 1, 1, 2, 1);
                MenuDialog<MainForm.ScaleDraft>(main, d => d.Factor = 2, true, "Edit", "Scale");
                // Factor 2 about (0, 0) takes (1, 1)-(2, 1) to (2, 2)-(4, 2).
                PlanMouseTests.PlanClick(main, 0, 0);

                Assert.Equal(new[] { new[] { 2.0, 2, 4, 2 } }, Lines(main));
            }
        }

        [Fact]
        public void ReplicateAddsTheCopiesAtTheTypedStep()
        {
            using (var main = NewProject())
            {
                SelectedLine(main, 0, 0, 2, 0);
                // Three copies at a 5 m step in y give lines at y = 0, 5, 10 and 15, with x
                // unchanged.
                MenuDialog<MainForm.ReplicateDraft>(main, d => { d.Copies = 3; d.Dy = 5; }, true, "Edit", "Replicate");

                Assert.Equal(new[] { 0.0, 5, 10, 15 }, Lines(main).Select(l => l[1]));
                Assert.All(Lines(main), l => Assert.Equal(new[] { 0.0, 2 }, new[] { l[0], l[2] }));
            }
        }

        [Fact]
        public void SavedBlockOfTwoBeamsAndAColumnIsInsertedAtTheClickedPoint()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                // Save Block writes to the Blocks folder of the data folder; this test gives it one of its own.
                string data = Myglobals.theApplicationData;
                // The old data folder is kept in data and written back at the end of the test.
                Myglobals.theApplicationData = Environment.GetEnvironmentVariable("AMS_APPDATA");
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C30-E", 30000, 0.2, 2.5, 30, 30);
                int sec = api.EnsureFrameSection("R30-E", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, mat);
                // Joints a, b and c are at level 3 and d is on the ground below b.
                int a = api.AddJoint(0, 0, 3), b = api.AddJoint(4, 0, 3), c = api.AddJoint(4, 3, 3), d = api.AddJoint(4, 0, 0);
                // The three frames are beam a-b, beam b-c and column d-b, and all of them are
                // selected.
                foreach (int f in new[] { api.AddFrame(a, b, sec), api.AddFrame(b, c, sec), api.AddFrame(d, b, sec) })
                    StructuralModelAnalysisBridge.SetFrameSelected(f, 1);

                MenuDialog<MainForm.BlockDraft>(main, x => x.Name = "Bay", true, "Edit", "Save Block");
                // The click at (0, 0) on the plan at level 3 gives the block's base point (0, 0,
                // 3).
                PlanMouseTests.PlanClick(main, 0, 0);
                // The prompt offers only the saved blocks, "Bay" first.
                MenuDialog<MainForm.InsertBlockDraft>(main, x =>
                {
                    // GetStandardValuesExclusive returning true means the converter allows only
                    // the names it lists.
                    TypeConverter names = TypeDescriptor.GetProperties(x)["Name"].Converter;
                    Assert.True(names.GetStandardValuesExclusive());
                    Assert.Equal(new[] { "Bay" }, names.GetStandardValues().Cast<string>());
                    Assert.Equal("Bay", x.Name);
                }, true, "Edit", "Insert Block");
                // Base (0, 0, 3) to (10, 0, 3): each new member is 10 m further along X.
                PlanMouseTests.PlanClick(main, 10, 0);

                // The insert adds three frames, numbered 4 to 6 in the order they were saved.
                Assert.Equal(6, api.FrameCount);
                var ends = Enumerable.Range(4, 3).Select(f => new[] { StructuralModelAnalysisBridge.GetFrameFirstJoint(f), StructuralModelAnalysisBridge.GetFrameSecondJoint(f) }
                    .Select(j => api.GetJointCoordinates(j)).ToArray()).ToArray();
                Assert.Equal(new[]
                {
                    new[] { (10.0, 0.0, 3.0), (14.0, 0.0, 3.0) },
                    new[] { (14.0, 0.0, 3.0), (14.0, 3.0, 3.0) },
                    new[] { (14.0, 0.0, 0.0), (14.0, 0.0, 3.0) },
                }, ends);
                Assert.Equal(1, Myglobals.TheFileIsChanged);
                Myglobals.theApplicationData = data;
            }
        }

        [Fact]
        public void BlockSavedWithoutABasePointStartsAtTheSelectionsLowestCorner()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                string data = Myglobals.theApplicationData;
                Myglobals.theApplicationData = Environment.GetEnvironmentVariable("AMS_APPDATA");
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C30-E", 30000, 0.2, 2.5, 30, 30);
                int sec = api.EnsureFrameSection("R30-E", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, mat);
                StructuralModelAnalysisBridge.SetFrameSelected(api.AddFrame(api.AddJoint(2, 5, 3), api.AddJoint(4, 1, 0), sec), 1);

                // hala 0 replaces the passed point by the per-axis minimum of the selection, (2, 1, 0).
                Assert.Equal(1, ElementsBlocks.SaveBlock(0, 9, 9, 9, "Low"));
                ElementsBlocks.SaveBlock1(0, 9, 9, 9, "Low1");
                foreach (string name in new[] { "Low", "Low1" })
                    Assert.Equal(new[] { 2.0, 1, 0 }, System.IO.File.ReadLines(System.IO.Path.Combine(Myglobals.theApplicationData, "Blocks", name + ".abf")).Take(3).Select(v => Convert.ToDouble(v)));
                Myglobals.theApplicationData = data;
            }
        }

        [Fact]
        public void InsertBlockWithNoBlockSavedTellsSoAndChangesNothing()
        {
            using (var main = PlanMouseTests.ProjectAtLevel3())
            {
                string data = Myglobals.theApplicationData;
                Myglobals.theApplicationData = Environment.GetEnvironmentVariable("AMS_APPDATA");
                // The windows opened by the menu command are closed and their texts collected, and
                // exactly one message is expected.
                var shown = RunClosingWindows(() => Menu(main, "Edit", "Insert Block"));
                Assert.Contains("No block has been saved", Assert.Single(shown));
                // A later plan click still adds no frame.
                PlanMouseTests.PlanClick(main, 10, 0);
                Assert.Equal(0, new AMSAPI(main).FrameCount);
                Myglobals.theApplicationData = data;
            }
        }
    }
}
