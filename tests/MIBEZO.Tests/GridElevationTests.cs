using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Define > Grid Systems..., the elevations along the grids and the grids in the project file.</summary>
    public class GridElevationTests
    {
        /// <summary>
        /// Define > Grid Systems... with X lines A at 0 and B at 6 (typed B first) and Y lines 1
        /// at 0 and 2 at 5, closed with OK.
        /// </summary>
        internal static void DefineGrids(MainForm main)
        {
            AnswerDialog<GridSystemsForm>(() => Menu(main, "Define", "Grid Systems..."), f =>
            {
                DataGridView[] tables = f.Controls.OfType<DataGridView>().ToArray();
                tables[0].Rows.Add("B", "6");
                tables[0].Rows.Add("A", "0");
                tables[1].Rows.Add("1", "0");
                tables[1].Rows.Add("2", "5");
                ((Button)f.AcceptButton).PerformClick();
            }, true);
        }

        [Fact]
        public void ElevationAlongADefinedGridShowsTheFramesOnIt()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                api.SetStories(0, new[] { new StoryDefinition("Story1", 3) });
                int mat = api.EnsureMaterial("C30-G", 30000, 0.2, 2.5, 30, 30);
                int sec = api.EnsureFrameSection("R30", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, mat);
                int a1 = api.AddJoint(0, 0, 0), a1t = api.AddJoint(0, 0, 3);
                int a2 = api.AddJoint(0, 5, 0), a2t = api.AddJoint(0, 5, 3);
                int b1 = api.AddJoint(6, 0, 0), b1t = api.AddJoint(6, 0, 3);
                // On grid A (x = 0): the columns at and the beam between them.
                int[] onA = { api.AddFrame(a1, a1t, sec), api.AddFrame(a2, a2t, sec), api.AddFrame(a1t, a2t, sec) };
                api.AddFrame(a1t, b1t, sec);
                api.AddFrame(b1, b1t, sec);

                DefineGrids(main);

                // Sorted by ordinate: line 1 is A, from (0, 0) to (0, 5), 6 m from B.
                Assert.Equal(2, GridLine.OnX);
                Assert.Equal(2, GridLine.OnY);
                MIBEZO.Classes.StructuralGridLine a = MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(1);
                Assert.Equal(new object[] { "A", 0.0, 0.0, 0.0, 5.0, 6.0 }, new object[] { a.Name, a.X1Real, a.Y1Real, a.X2Real, a.Y2Real, a.Distance });
                Assert.Equal(4, Myglobals.elevNumbers);

                Menu(main, "View", "New Elevation View");
                ViewportControl elevation = DocumentViewService.LastActivated;
                Assert.Equal(ViewKind.Elev, elevation.Session.Kind);
                Assert.StartsWith("Elevation View - A", elevation.Session.Title);
                int[] shown = Enumerable.Range(1, api.FrameCount).Where(f => DROWcls.FrameCrossesElevationDiagramSlice(f)).ToArray();
                Assert.Equal(onA, shown);

                // A beam drawn on the plan near the bare intersection B-2 ends on it.
                Myglobals.SelectedStory = 1;
                Menu(main, "View", "Story Up");
                Menu(main, "Draw", "Draw Beam/Column");
                PlanMouseTests.Clicks(main, 6.03, 0.02, 5.96, 5.04);
                Menu(main, "Select", "Select Tool");
                Assert.Equal(6, api.FrameCount);
                int end = MIBEZO.Core.Model.StructuralModelAnalysisBridge.GetJointCount();
                Assert.Equal((6.0, 5.0, 3.0), api.GetJointCoordinates(end));
            }
        }

        [Fact]
        public void FileNewForgetsTheClosedProjectsElevation()
        {
            using (var main = NewProject())
            {
                DefineGrids(main);
                // The elevation along grid line 2, the project's last, shown, then its tab closed.
                main.ActivateExistingOrOpenElevation(4, 4);
                ViewportControl shown = DocumentViewService.LastActivated;
                Assert.True(main.DocumentSplitHost.HostContaining(shown).CloseViewport(shown));
                Myglobals.TheFileIsChanged = 0;
                Menu(main, "File", "New");
                DefineGrids(main);

                Menu(main, "View", "New Elevation View");
                Assert.StartsWith("Elevation View - A", DocumentViewService.LastActivated.Session.Title);
                Assert.Equal(Myglobals.elevGridLine[Myglobals.Selectedelev], Myglobals.SelectedelevN);
            }
        }

        [Fact]
        public void SavedGridsOpenAgain()
        {
            using (var main = NewProject())
            {
                DefineGrids(main);
                string path = Path.Combine(FreshAppData(), "grids.Amsf");
                Myglobals.TheFileName = path;
                main.SaveProjectFile(0);
                main.MakeNewFile(0);
                Assert.Equal(0, GridLine.OnX + GridLine.OnY);

                main.OpenProjectFile(1, path);

                Assert.Equal(2, GridLine.OnX);
                Assert.Equal(2, GridLine.OnY);
                Assert.Equal(new[] { "A", "B", "1", "2" }, Enumerable.Range(1, 4).Select(i => MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(i).Name));
                Assert.Equal(5.0, MIBEZO.Core.Model.GridStoreAccess.EnsureGridLine(4).Y1Real);
                // One elevation along each grid line, as before the save.
                Assert.Equal(4, Myglobals.elevNumbers);
            }
        }
    }
}
