/*
 * Checks three things: frames drawn with the mouse on a plan take the first defined section, loads
 * assigned through the Frame Loads dialog give hand-calculated pinned reactions, and the Results
 * Tables name each load's pattern. TwoLoadedBeams builds the shared model in order: it defines a
 * section and the LIVE-D pattern, draws two beams, pins every joint, selects everything and fills
 * the dialog. The tests then run the analysis or open the tables on that model. The tables test
 * changes the global table selection and restores it in a finally block.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;
using static MIBEZO.Tests.PlanMouseTests;

namespace MIBEZO.Tests
{
    using static FrameLoadIfcPushoverTests;

    /// <summary>
    /// Frames drawn after a section is defined, loaded through Assign > Frame Loads on two
    /// lengths, analysed, and their loads listed in the Results Tables.
    /// </summary>
    public class DrawnFrameLoadTests
    {
        /// <summary>
        /// A 6 m beam from (0, 0) and a 5 m one from (0, 5), drawn on the plan after a section is
        /// defined, pinned at their ends; Assign > Frame Loads on both adds 10 kN/m and 5 kN at
        /// 2 m, downwards, in LIVE-D.
        /// </summary>
        static AMSAPI TwoLoadedBeams(MainForm main)
        {
            var api = new AMSAPI(main);
            Section(api);
            api.EnsureLoadPattern("LIVE-D", "Live");
            foreach (double y in new[] { 0.0, 5.0 })
            {
                Menu(main, "Draw", "Draw Beam/Column");
                // The end x is 6 - y / 5, so y = 0 gives a beam from x = 0 to 6 m and y = 5 gives
                // one from 0 to 5 m.
                Clicks(main, 0, y, 6 - y / 5, y);
                Menu(main, "Select", "Select Tool");
            }
            // Every joint, both ends of both beams, is pinned, so each beam is simply supported
            // and its reactions follow the hand formula.
            foreach (var j in api.GetJointList()) api.SetSupport(j.Index, SupportType.Pinned);
            // Everything is selected so that the dialog's loads go on both frames.
            Menu(main, "Select", "Select All");
            MenuDialog<FrameLoadsPropertyModel>(main, m =>
            {
                m.NewDistributed.Pattern = "LIVE-D";
                // Loads are given in newtons and converted to the display units, so the test holds
                // whatever force unit is shown.
                m.NewDistributed.Uniform = DisplayUnits.FromNewton(DisplayQty.ForcePerLength, 10000);
                m.NewPoint.Pattern = "LIVE-D";
                m.NewPoint.Value1 = DisplayUnits.FromNewton(DisplayQty.Force, 5000);
                // The point load's distance, 2 m, is measured along the frame from its start.
                m.NewPoint.Distance1 = DisplayUnits.LengthScreen(2);
            }, true, "Assign", "Frame", "Frame Loads...");
            return api;
        }

        [Fact]
        public void FramesAndWallsDrawnInANewProjectTakeTheFirstDefinedSection()
        {
            using (var main = ProjectAtLevel3())
            {
                int sec = Section(new AMSAPI(main));
                // Wall section 1 is named before the wall is drawn, so the drawn wall has a
                // section to take.
                WallStoreAccess.EnsureWall(1).Name = "W20-D";
                Wall.Number = 1;
                Menu(main, "Draw", "Draw Beam/Column");
                Clicks(main, 0, 0, 4, 0);
                Menu(main, "Draw", "Draw Walls (Plan)");
                Clicks(main, 0, 5, 4, 5);
                Menu(main, "Select", "Select Tool");
                // The frame takes the section that Section defined; the shell takes wall section
                // 1.
                Assert.Equal(sec, StructuralModelAnalysisBridge.GetFrameSection(1));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetShellSection(1));
            }
        }

        [Fact]
        public void APointLoadAt2mOnTwoDrawnBeamsGivesTheHandReactions()
        {
            using (var main = ProjectAtLevel3())
            {
                var api = TwoLoadedBeams(main);
                Assert.Equal(1, main.ApiRunAnalysis());
                // Each beam: R = w L / 2 + P (L - a) / L at its start, w L / 2 + P a / L at its end.
                foreach (double L in new[] { 6.0, 5.0 })
                {
                    // This maps each length back to its beam's start: L = 6 gives y = 0 and L = 5
                    // gives y = 5.
                    double y = (6 - L) * 5;
                    foreach (double x in new[] { 0, L })
                    {
                        // The joint is found by its coordinates within 1e-6, not by an assumed
                        // index.
                        int j = api.GetJointList().Single(p => Math.Abs(p.X - x) < 1e-6 && Math.Abs(p.Y - y) < 1e-6).Index;
                        JointResultRange r;
                        Assert.True(api.TryGetJointReaction(j, "LIVE-D", out r), "no reaction at joint " + j);
                        // For L = 6 at x = 0: 10000·3 + 5000·4/6 = 33333.333 N; at x = 6: 30000 +
                        // 5000·2/6 = 31666.667 N. Both are checked to three decimals.
                        Assert.Equal(10000 * L / 2 + 5000 * (x == 0 ? L - 2 : 2) / L, r.Max[2], 3);
                    }
                }
                // File > New drops the results, their diagram and the lock with the old model.
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(0);
                Assert.EndsWith("(m)", DocumentViewService.GetActivePlanViewport().Session.Title);
                Assert.Equal(0, Myglobals.IfAnalysis + Myglobals.StructureIsBlocked);
            }
        }

        [Fact]
        public void TheFrameLoadsTablesNameEachLoadsPattern()
        {
            using (var main = ProjectAtLevel3())
            {
                TwoLoadedBeams(main);
                // The global table selection is cloned here so that the finally block can put it
                // back.
                int oldN = Myglobals.SelectedTablesN;
                int[] oldFlags = (int[])Myglobals.SelectedTables.Clone();
                string[] oldNames = (string[])Myglobals.SelectedTablesS.Clone();
                // Exactly two tables are selected, the distributed and point frame-load tables, in
                // slots 1 and 2.
                Myglobals.SelectedTablesN = 2;
                Myglobals.SelectedTables[1] = Myglobals.SelectedTables[2] = 1;
                Myglobals.SelectedTablesS[1] = "Frame Loads - Distributed";
                Myglobals.SelectedTablesS[2] = "Frame Loads - Point";
                try
                {
                    Menu(main, "Analyze", "Results Tables...");
                    using (var tables = OpenFormsNow().OfType<ResultsTablesForm>().Single())
                    {
                        DataGridView grid = tables.Controls.OfType<DataGridView>().First();
                        // comboBox2 shows the selected tables one at a time: index 0 is the
                        // distributed loads and index 1 the point loads.
                        foreach (int table in new[] { 0, 1 })
                        {
                            ((ComboBox)tables.Controls.Find("comboBox2", true)[0]).SelectedIndex = table;
                            var rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                            // One load of each kind on each frame, both in LIVE-D.
                            Assert.Equal(new[] { "1", "2" }, rows.Select(r => Convert.ToString(r.Cells[1].Value)).OrderBy(s => s));
                            Assert.All(rows, r => Assert.Equal("LIVE-D", Convert.ToString(r.Cells[3].Value)));
                        }
                        tables.Close();
                    }
                }
                finally
                {
                    Myglobals.SelectedTablesN = oldN;
                    // The saved values are copied back into the existing global arrays instead of
                    // replacing them.
                    Array.Copy(oldFlags, Myglobals.SelectedTables, oldFlags.Length);
                    Array.Copy(oldNames, Myglobals.SelectedTablesS, oldNames.Length);
                }
            }
        }
    }
}
