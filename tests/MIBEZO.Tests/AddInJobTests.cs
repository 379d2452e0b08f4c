/*
 * Drives the program's add-ins through the main window's Add-Ins menu, with no direct calls into
 * their code. Each test resets app data, copies the built Plugins DLLs beside the test binaries
 * before creating a MainForm, and builds a small frame model through AMSAPI. It then clicks menu
 * items to run commands, catching the Sample Add-In's message box text. It reaches the collapse
 * window's private fields and its OnPicked method by reflection. Myglobals.TheFileName and
 * TheFileIsChanged are static and shared by every test, so tests set them before use and put
 * TheFileName back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MIBEZO.Tests
{
    public class AddInJobTests
    {
        /// <summary>Copies the program's Plugins folder next to the tests (as AddInTests does).</summary>
        static void CopyProgramPlugins()
        {
            // With tests built to tests/MIBEZO.Tests/bin/Debug/net48, config is "Debug", and the
            // five ".." steps climb from net48 to the folder that holds tests, giving
            // MIBEZO/bin/Debug/net48/Plugins there.
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string config = new DirectoryInfo(here).Parent.Name;
            string source = Path.GetFullPath(Path.Combine(here, "..", "..", "..", "..", "..", "MIBEZO", "bin", config, "net48", "Plugins"));
            string target = Path.Combine(here, "Plugins");
            Directory.CreateDirectory(target);
            // GetFiles throws if the program's Plugins folder is missing, failing the test early;
            // the overwrite flag lets a rerun replace DLLs copied before.
            foreach (string dll in Directory.GetFiles(source, "*.dll"))
                File.Copy(dll, Path.Combine(target, Path.GetFileName(dll)), true);
        }

        static ToolStripMenuItem AddInsMenu(MainForm main)
        {
            // The "&" marking a WinForms access key is stripped, so "&Add-Ins" matches; Single
            // throws when there is no such menu or more than one.
            return main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == "Add-Ins");
        }

        static ToolStripMenuItem AddInCommand(MainForm main, string category, string name)
        {
            // Category and command names are matched exactly, with no "&" stripping, and Single
            // fails the test on a missing or duplicated entry.
            ToolStripMenuItem group = AddInsMenu(main).DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == category);
            return group.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == name);
        }

        /// <summary>
        /// Shows the main window as the program does (the analysis reports progress on it) and
        /// answers the start-up licence notice with "Continue" from another thread.
        /// </summary>
        static void ShowMainWindow(MainForm main)
        {
            Assert.True(TestEnvironment.ShowMainWindow(main), "the start-up notice did not appear");
        }

        /// <summary>Two sections, then a column (joints 1-2, section 2) and a beam (joints 2-3).</summary>
        static void BuildPortal(AMSAPI api)
        {
            api.CleanModel();
            int mat = api.EnsureMaterial("Steel-T", 200000, 0.3, 7.85, 250, 400);
            int s1 = api.EnsureFrameSection("R300x400", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.3 }, mat);
            int s2 = api.EnsureFrameSection("R300x500", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
            int j1 = api.AddJoint(0, 0, 0);
            int j2 = api.AddJoint(0, 0, 3);
            int j3 = api.AddJoint(4, 0, 3);
            // The column from joint 1 to 2 gets the second section, the value the Sample Add-In is
            // expected to change to 1.
            api.AddFrame(j1, j2, s2);
            api.AddFrame(j2, j3, s1);
        }

        [Fact]
        public void SampleAddInReportsTheModelAndSetsFrameOneToSectionOne()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            using (var main = new MainForm(null))
            {
                // File > New with nothing unsaved: sections left by earlier tests go too.
                Myglobals.TheFileIsChanged = 0;
                main.MakeNewFile(0);
                var api = new AMSAPI(main);
                BuildPortal(api);
                // Confirms the starting section is 2, so the later switch to 1 can only come from
                // the add-in.
                Assert.Equal(2, api.GetFrame(1).SectionIndex);

                // AnswerMessageBox runs the click and returns the text of the box it answered; the
                // result is asserted non-null before its content is checked.
                string shown = TestEnvironment.AnswerMessageBox(() => AddInCommand(main, "Samples", "Sample Add-In").PerformClick());
                Assert.NotNull(shown);
                Assert.Contains("Joints=3, Frames=2, Sections=2", shown);
                Assert.Contains("J1=(0.000, 0.000, 0.000)", shown);
                // The report still says sec=2 while frame 1 ends with section 1, so the model is
                // read before the section is changed.
                Assert.Contains("F1 joints 1-2, sec=2", shown);
                Assert.Equal(1, api.GetFrame(1).SectionIndex);

                // An empty model: nothing to read and nothing changed.
                api.CleanModel();
                // Running again on the emptied model must report n/a for joint and frame 1 and
                // must show no error text.
                shown = TestEnvironment.AnswerMessageBox(() => AddInCommand(main, "Samples", "Sample Add-In").PerformClick());
                Assert.NotNull(shown);
                Assert.Contains("Joints=0, Frames=0", shown);
                Assert.Contains("J1=n/a", shown);
                Assert.Contains("F1=n/a", shown);
                Assert.DoesNotContain("error", shown, StringComparison.OrdinalIgnoreCase);
            }
        }

        static object Field(object owner, string name)
        {
            // GetField returns null when no such private field exists, so renaming one of the
            // window's fields makes GetValue throw a NullReferenceException here.
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static string UiText(Form collapse, string name)
        {
            // Reads a public string field, such as Ready or SaveFirst, from the window's private
            // _text object, so expected statuses come from the same strings the window shows
            // rather than literals.
            object text = Field(collapse, "_text");
            return (string)text.GetType().GetField(name).GetValue(text);
        }

        /// <summary>Solid and pile volume as the collapse window shows them.</summary>
        static string[] Volumes(Form collapse)
        {
            var values = (Label[])Field(collapse, "_values");
            return new[] { values[7].Text, values[8].Text };
        }

        static Form OpenCollapseWindow(MainForm main)
        {
            AddInCommand(main, "Tools", "Collapse Simulation").PerformClick();
            // PerformClick returns while the window stays open, so it is found among the open
            // forms by type name; a second CollapseForm left open would make Single throw.
            return TestEnvironment.OpenFormsNow().Single(f => f.GetType().Name == "CollapseForm");
        }

        [Fact]
        public void CollapseSimulationReadsTheModelPlaysAndGivesTheSameVolumesForTheSameSeed()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            using (var main = new MainForm(null))
            {
                var api = new AMSAPI(main);
                BuildPortal(api);
                Form collapse = OpenCollapseWindow(main);
                try
                {
                    Assert.Equal(UiText(collapse, "Ready"), ((Label)Field(collapse, "_status")).Text);
                    string[] first = Volumes(collapse);
                    // The number before the first space of each label is parsed invariantly. The
                    // members hold at most 0.3 × 0.5 × 3 + 0.3 × 0.4 × 4 = 0.45 + 0.48 = 0.93,
                    // under the 0.95 bound.
                    double solid = double.Parse(first[0].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
                    double pile = double.Parse(first[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
                    // Two rectangular members: 0.3 x 0.5 x 3 + 0.3 x 0.4 x 4 of material at most; the pile is bulkier.
                    Assert.InRange(solid, 0.1, 0.95);
                    Assert.True(pile > solid, "pile " + pile + " solid " + solid);

                    // Full collapse: the play button starts the animation.
                    ((Button)Field(collapse, "_play")).PerformClick();
                    // Playing is a property of the private _view object, read by reflection.
                    Assert.True((bool)Field(collapse, "_view").GetType().GetProperty("Playing").GetValue(Field(collapse, "_view")));

                    // A fresh window with the same seed (1) builds the same collapse.
                    collapse.Close();
                    collapse = OpenCollapseWindow(main);
                    // The volume texts are compared as strings, so they must match to every shown
                    // digit.
                    Assert.Equal(first, Volumes(collapse));
                }
                finally { collapse.Close(); }
            }
        }

        [Fact]
        public void StabilityCheckWithoutASavedProjectAsksToSaveFirst()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            using (var main = new MainForm(null))
            {
                var api = new AMSAPI(main);
                BuildPortal(api);
                // An empty file name stands for an unsaved project, which makes the check answer
                // SaveFirst.
                Myglobals.TheFileName = "";
                Form collapse = OpenCollapseWindow(main);
                try
                {
                    string status = CheckStability(collapse, 0, 0, 1.5, 3m, 20m);
                    Assert.Equal(UiText(collapse, "SaveFirst"), status);
                    // Both portal frames are still there, so the refused check removed nothing.
                    Assert.Equal(2, api.FrameCount);
                }
                finally { collapse.Close(); }
            }
        }

        [Fact]
        public void ReloadKeepsBothAddInsAndTheReportListsThemLoaded()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            using (var main = new MainForm(null))
            {
                ToolStripMenuItem sample = AddInCommand(main, "Samples", "Sample Add-In");
                AddInsMenu(main).DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == "Reload add-ins").PerformClick();
                // The menu is rebuilt from the reloaded add-ins.
                Assert.NotSame(sample, AddInCommand(main, "Samples", "Sample Add-In"));
                // Single throws unless Collapse Simulation is still listed after the reload.
                AddInCommand(main, "Tools", "Collapse Simulation");

                // Matched by prefix, since the report item's text may carry more after "Add-in
                // report".
                string report = TestEnvironment.AnswerMessageBox(() => AddInsMenu(main).DropDownItems.OfType<ToolStripMenuItem>()
                    .Single(m => m.Text.StartsWith("Add-in report")).PerformClick());
                Assert.NotNull(report);
                Assert.Contains("[Loaded] Sample Add-In 1.0 (SampleAddIn.dll)", report);
                Assert.Contains("[Loaded] Collapse Simulation 1.0.0 (DRADEREX.AddIns.CollapseSim.dll)", report);
                Assert.DoesNotContain("[Failed]", report);
            }
        }

        /// <summary>Picks the damage point, sets radius and drop divisor and runs the stability check.</summary>
        static string CheckStability(Form collapse, double x, double y, double z, decimal radius, decimal dropDivisor)
        {
            ((RadioButton)Field(collapse, "_modeStay")).Checked = true;
            ((NumericUpDown)Field(collapse, "_radius")).Value = radius;
            ((NumericUpDown)Field(collapse, "_dropN")).Value = dropDivisor;
            // A click on the building picks the damage point (the view raises WorldPicked).
            Type vec = collapse.GetType().Assembly.GetType("DRADEREX.AddIns.CollapseSim.Vec3");
            // Calls the pick handler directly with a Vec3 taken by name from the window's own
            // assembly and built from the three doubles. The NumericUpDown values set above throw
            // ArgumentOutOfRangeException if outside the control's range.
            collapse.GetType().GetMethod("OnPicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(collapse, new[] { Activator.CreateInstance(vec, x, y, z) });
            ((Button)Field(collapse, "_play")).PerformClick();
            // The status is read as soon as PerformClick returns, so these tests expect the check
            // to finish inside the click.
            return ((Label)Field(collapse, "_status")).Text;
        }

        /// <summary>An empty model with a Dead pattern carrying self weight and a solid steel section (MPa).</summary>
        static int SteelSection(AMSAPI api, double depth)
        {
            api.CleanModel();
            api.EnsureLoadPattern("Dead", "Dead", 1.0);
            int mat = api.EnsureMaterial("Steel-T", 200000, 0.3, 7.85, 250, 400);
            // The section name embeds the depth in millimetres, for example 0.5 gives "R300x500".
            return api.EnsureFrameSection("R300x" + (depth * 1000), FrameSectionShape.Rect, new FrameSectionDimensions { Depth = depth, Width = 0.3 }, mat);
        }

        static int Support(AMSAPI api, double x)
        {
            int j = api.AddJoint(x, 0, 0);
            // All six degrees of freedom are restrained, making the fixed base of a column.
            api.SetJointRestraints(j, 1, 1, 1, 1, 1, 1);
            return j;
        }

        static int[] FrameJoints(AMSAPI api)
        {
            // Frames become a flat start, end, start, end list in list order, so comparing two
            // lists checks that the same frames, joints and order exist after the check.
            return api.GetFrameList().SelectMany(f => new[] { f.StartJoint, f.EndJoint }).ToArray();
        }

        [Fact]
        public void StabilityCheckJudgesARedundantFrameAndAPropLessCantileverAndRestoresTheModel()
        {
            TestEnvironment.FreshAppData();
            CopyProgramPlugins();
            // A GUID in the folder name keeps runs from sharing or colliding on the temporary
            // project folder.
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-stay-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var main = new MainForm(null))
            {
                ShowMainWindow(main);
                var api = new AMSAPI(main);
                // A project name is set so the check goes past the SaveFirst refusal seen in the
                // previous test.
                Myglobals.TheFileName = Path.Combine(dir, "frame.amsf");
                try
                {
                    // Two bays, three fixed columns, a continuous beam: losing the middle column
                    // leaves an 8 m beam that still carries itself.
                    int sec = SteelSection(api, 0.5);
                    int[] top = new int[3];
                    for (int i = 0; i < 3; i++)
                    {
                        // For i = 0, 1, 2 supports sit at x = 0, 4, 8 with tops at height 3;
                        // columns are frames 1-3 and the two beams frames 4-5.
                        int b = Support(api, 4 * i);
                        top[i] = api.AddJoint(4 * i, 0, 3);
                        api.AddFrame(b, top[i], sec);
                    }
                    api.AddFrame(top[0], top[1], sec);
                    api.AddFrame(top[1], top[2], sec);
                    int[] before = FrameJoints(api);
                    Form collapse = OpenCollapseWindow(main);
                    try
                    {
                        // The point (4, 0, 1) is on the middle column, 2 m below the beams and 4 m
                        // from the outer columns, so with radius 0.5 only that column is expected
                        // to be removed.
                        string status = CheckStability(collapse, 4, 0, 1, 0.5m, 20m);
                        Assert.StartsWith("Stands. ", status);
                        Assert.Contains("Removed 1 frames", status);
                        // The model must be restored after the check, with every frame back on its
                        // joints.
                        Assert.Equal(before, FrameJoints(api));
                    }
                    finally { collapse.Close(); }

                    // A tower column carries a beam propped at x = 4 and running on to x = 0;
                    // without the prop the beam end at x = 0, 5 m up, drops as a long cantilever.
                    sec = SteelSection(api, 0.3);
                    // Tower column at x = 8 and prop column at x = 4 both reach height 5, a 4 m
                    // beam joins them and a second 4 m beam runs from the prop to x = 0.
                    int tower = api.AddJoint(8, 0, 5);
                    api.AddFrame(Support(api, 8), tower, sec);
                    int prop = api.AddJoint(4, 0, 5);
                    api.AddFrame(Support(api, 4), prop, sec);
                    api.AddFrame(tower, prop, sec);
                    api.AddFrame(prop, api.AddJoint(0, 0, 5), sec);
                    before = FrameJoints(api);
                    collapse = OpenCollapseWindow(main);
                    try
                    {
                        // The point (4, 0, 1.5) is on the prop, 4 m from the tower column and 3.5
                        // m below the beams, so radius 3 takes out only the prop.
                        string status = CheckStability(collapse, 4, 0, 1.5, 3m, 200m);
                        Assert.StartsWith("Collapses. ", status);
                        Assert.Contains("Removed 1 frames", status);
                        Assert.Equal(before, FrameJoints(api));
                    }
                    finally { collapse.Close(); }
                }
                finally
                {
                    // TheFileName is static, so it is cleared here; otherwise later tests would
                    // start with this project name set.
                    Myglobals.TheFileName = "";
                    main.Close();
                    // Failure to delete the temporary folder is ignored so it cannot fail the test
                    // after its asserts have passed.
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }
    }
}
