using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>Graphics on an elevation: File > Import > DXF onto the elevation shown, and picked there with the mouse.</summary>
    public class ElevationGraphicsTests
    {
        /// <summary>
        /// The elevation along grid A (x = 0, from y = 0 to 5) shown at 50 px/m, and a DXF of two
        /// lines imported onto it: 1 from (1, 0) to (1, 2), 2 from (3, 1) to (4, 1).
        /// </summary>
        static void ImportTwoLinesOnElevationA(MainForm main)
        {
            GridElevationTests.DefineGrids(main);
            Menu(main, "View", "New Elevation View");
            Myglobals.Zoomelev = 50;
            DocumentViewService.LastActivated.Session.CaptureFromMyglobals();
            string dxf = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"), "elevation.dxf");
            Directory.CreateDirectory(Path.GetDirectoryName(dxf));
            File.WriteAllText(dxf, string.Join("\n", new[]
            {
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "10", "1.0", "20", "0.0", "11", "1.0", "21", "2.0",
                "0", "LINE", "8", "0", "10", "3.0", "20", "1.0", "11", "4.0", "21", "1.0",
                "0", "ENDSEC", "0", "EOF", ""
            }));
            string error;
            Assert.True(main.ImportDxf(dxf, out error), error);
        }

        /// <summary>The elevation lines as (x1, y1, z1, x2, y2, z2), rounded to 1e-4.</summary>
        static double[][] LinesE(MainForm main)
        {
            return Enumerable.Range(1, Myglobals.LineObjectNumberE).Select(i => main.LineObjectE[i])
                .Select(l => new[] { l.X1Real, l.Y1Real, l.Z1Real, l.X2Real, l.Y2Real, l.Z2Real }.Select(v => Math.Round(v, 4) + 0.0).ToArray()).ToArray();
        }

        /// <summary>A left click (down, up) on the elevation at a pixel of it, or with a second pixel a drag to there.</summary>
        static void ElevClick(MainForm main, double sx, double sy, double toX = double.NaN, double toY = double.NaN)
        {
            main.DocumentView_ElevMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(sx), (int)Math.Round(sy), 0));
            main.DocumentView_ElevMouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(double.IsNaN(toX) ? sx : toX), (int)Math.Round(double.IsNaN(toY) ? sy : toY), 0));
        }

        [Fact]
        public void ADxfImportedWithAnElevationShownLiesOnThatElevation()
        {
            using (var main = NewProject())
            {
                ImportTwoLinesOnElevationA(main);

                // DXF x runs along grid A (world y), DXF y is the height; nothing goes on the plan.
                Assert.Equal(new[] { new[] { 0.0, 1, 0, 0, 1, 2 }, new[] { 0.0, 3, 1, 0, 4, 1 } }, LinesE(main));
                Assert.All(Enumerable.Range(1, 2), i => Assert.Equal(Myglobals.SelectedelevN, main.LineObjectE[i].AtElevation));
                Assert.Equal(0, Myglobals.LineObjectNumber);
            }
        }

        [Fact]
        public void AClickOrAWindowOnTheElevationPicksAGraphicToRotateOrDelete()
        {
            using (var main = NewProject())
            {
                ImportTwoLinesOnElevationA(main);
                LineObjectsE first = main.LineObjectE[1], second = main.LineObjectE[2];

                // A click on empty elevation (above both lines) selects nothing and moves nothing.
                ElevClick(main, first.X12d, first.Y22d - 50);
                Assert.Equal(new[] { 0, 0 }, new[] { first.Selected, second.Selected });

                // The middle of line 1 as drawn picks it alone.
                ElevClick(main, (first.X12d + first.X22d) / 2, (first.Y12d + first.Y22d) / 2);
                Assert.Equal(new[] { 1, 0 }, new[] { first.Selected, second.Selected });

                // Turned a quarter counterclockwise about its foot (0, 1, 0): up turns to -y along the grid.
                MenuDialog<MainForm.RotateDraft>(main, d => { d.Angle = 90; d.Copies = 1; d.DeleteOriginal = true; }, true, "Edit", "Rotate");
                main.DocumentView_ElevMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(first.X12d), (int)Math.Round(first.Y12d), 0));
                Assert.Equal(new[] { new[] { 0.0, 1, 0, 0, -1, 0 }, new[] { 0.0, 3, 1, 0, 4, 1 } }, LinesE(main));

                // A window drawn around line 2 picks it instead; Edit > Delete removes it and keeps line 1.
                main.RefreshView();
                ElevClick(main, second.X12d - 10, second.Y12d - 10, second.X22d + 10, second.Y22d + 10);
                Assert.Equal(new[] { 0, 1 }, new[] { first.Selected, second.Selected });
                Menu(main, "Edit", "Delete");
                Assert.Equal(new[] { new[] { 0.0, 1, 0, 0, -1, 0 } }, LinesE(main));
            }
        }
    }
}
