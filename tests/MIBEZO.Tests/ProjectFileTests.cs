/*
 * Checks that saving and reopening a project keeps the model, that New clears it, that a project
 * passed on the command line opens at start, that a save without a licence is refused, and that an
 * unreadable file is reported. Each test works on its own MainForm and builds its model through
 * AMSAPI. Project files go into fresh directories under the system temp folder; their paths are
 * gathered in tempDirs and deleted in Dispose. TheFileIsChanged is set to 0 before every
 * MakeNewFile call in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// File > New, Open and Save and the project named on the command line. Each test starts
    /// from a new empty project in a fresh main window and closes the project when done, so no
    /// model or file name is left to the next test.
    /// </summary>
    public class ProjectFileTests : IDisposable
    {
        readonly MainForm main;
        readonly AMSAPI api;
        /// <summary>
        /// Holds every directory that TempProject creates, so that Dispose can delete them.
        /// </summary>
        readonly List<string> tempDirs = new List<string>();

        public ProjectFileTests()
        {
            TestEnvironment.FreshAppData();
            main = new MainForm(null);
            api = new AMSAPI(main);
            Myglobals.TheFileIsChanged = 0;
            main.MakeNewFile(0);
        }

        public void Dispose()
        {
            Myglobals.TheFileIsChanged = 0;
            main.MakeNewFile(1);
            main.Dispose();
            foreach (string dir in tempDirs)
                try { Directory.Delete(dir, true); } catch { }
        }

        string TempProject(string name)
        {
            // A GUID in "N" format is 32 hex digits with no hyphens, which gives each call its own
            // directory. The returned file path is not created here.
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            tempDirs.Add(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>Frames, a wall and loads, built through the add-in API.</summary>
        void BuildModel()
        {
            // A new project has no sections: they are defined first, the wall section the way
            // the IFC import defines one.
            int concrete = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
            // A 0.3 wide, 0.5 deep rectangle in the C30 material.
            int section = api.EnsureFrameSection("B30x50", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, concrete);
            int wall = 1;
            // The wall section is made directly in the wall store, at index 1, rather than through
            // AMSAPI. The shell added below refers to it by that index.
            MIBEZO.Classes.StructuralWall ws = MIBEZO.Core.Model.WallStoreAccess.EnsureWall(wall);
            ws.Name = "W20"; ws.MaterialIndex = concrete; ws.Thickness = 0.2;
            // Joints a, b, c and d form a 5 × 3 rectangle in the plane y = 0. Joint e stands 4 off
            // that plane at the top of b–c.
            int a = api.AddJoint(0, 0, 0), b = api.AddJoint(5, 0, 0), c = api.AddJoint(5, 0, 3), d = api.AddJoint(0, 0, 3);
            int e = api.AddJoint(5, 4, 3);
            Assert.True(api.AddFrame(a, d, section) > 0);
            Assert.True(api.AddFrame(b, c, section) > 0);
            // The beam from c to e gets a rotation of 30, so the rotation is also checked after
            // the round trip.
            int beam = api.AddFrame(c, e, section, 30);
            Assert.True(beam > 0);
            Assert.True(api.AddShell(new[] { a, b, c, d }, ShellKind.Wall, wall) > 0);
            int live = api.EnsureLoadPattern("LIVE", "Live");
            api.AddFrameUniformLoad(beam, live, 12.5, ShellLoadDirectionKind.Gravity);
            // Joint e gets a force with Fz = -7 in LIVE; the round-trip test reads back exactly
            // that value.
            api.SetJointForces(e, live, 3, 0, -7, 0, 0, 0);
        }

        bool ExplorerLists(string text)
        {
            // Searches depth-first for the first TreeView anywhere inside the explorer, then
            // checks for a node whose text matches exactly at any depth.
            TreeView tree = AllControls(main.projectExplorer).OfType<TreeView>().First();
            return AllNodes(tree.Nodes).Any(n => n.Text == text);
        }

        /// <summary>
        /// Yields every descendant in pre-order: a child comes before its own children. It is lazy,
        /// so the tree is walked only as far as the caller reads.
        /// </summary>
        internal static IEnumerable<Control> AllControls(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child)) yield return inner;
            }
        }

        internal static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode inner in AllNodes(n.Nodes)) yield return inner;
            }
        }

        [Fact]
        public void SavedProjectOpensWithTheSameModel()
        {
            string path = TempProject("frames.Amsf");
            BuildModel();
            // The snapshots use anonymous types, which compare by value, so Assert.Equal on the
            // lists checks each field after the reopen.
            var joints = api.GetJointList().Select(j => new { j.X, j.Y, j.Z }).ToList();
            var frames = api.GetFrameList().Select(f => new { f.StartJoint, f.EndJoint, f.Section, f.RotateAngle }).ToList();
            var shells = api.GetShellList().Select(s => new { s.Kind, s.SectionId, J = string.Join(",", s.Joints) }).ToList();
            var patterns = api.GetLoadPatterns().Select(p => p.Name + "|" + p.Type).ToList();
            int live = api.GetLoadPatternIndex("LIVE");
            // Index frames.Count is the last frame added, the beam. Single() also asserts that it
            // carries exactly one load in LIVE.
            var load = api.GetFrameLoads(frames.Count, live).Single();

            // The save behind the licence check of File > Save.
            Myglobals.TheFileName = path;
            main.SaveProjectFile(0);
            Assert.Equal(1, main.theSaveIsDone);

            // The reopened model replaces the one in memory, so the comparisons below read only
            // what came from the file.
            main.OpenProjectFile(1, path);

            Assert.Equal(path, Myglobals.TheFileName);
            Assert.Equal(joints, api.GetJointList().Select(j => new { j.X, j.Y, j.Z }).ToList());
            Assert.Equal(frames, api.GetFrameList().Select(f => new { f.StartJoint, f.EndJoint, f.Section, f.RotateAngle }).ToList());
            Assert.Equal(shells, api.GetShellList().Select(s => new { s.Kind, s.SectionId, J = string.Join(",", s.Joints) }).ToList());
            Assert.Equal("W20", api.GetWallSections().Single().Name);
            Assert.Equal(patterns, api.GetLoadPatterns().Select(p => p.Name + "|" + p.Type).ToList());
            Assert.Equal(patterns.Count, api.LoadPatternCount);
            var back = api.GetFrameLoads(frames.Count, live).Single();
            Assert.Equal(load.Uniform, back.Uniform);
            Assert.Equal(ShellLoadDirectionKind.Gravity, back.Direction);
            JointForcesInfo forces;
            // joints.Count is 5, the index of joint e, the joint that was given the forces.
            Assert.True(api.TryGetJointForces(joints.Count, live, out forces));
            Assert.Equal(-7, forces.Fz);
        }

        [Fact]
        public void NewEmptiesTheModelTheCountersAndTheExplorer()
        {
            BuildModel();
            main.projectExplorer.RefreshExplorer();
            Assert.True(ExplorerLists("C30"));
            // With the changed flag cleared, MakeNewFile runs on a project marked as unchanged.
            Myglobals.TheFileIsChanged = 0;

            main.MakeNewFile(0);

            Assert.Equal(0, api.JointCount);
            Assert.Equal(0, api.FrameCount);
            Assert.Equal(0, api.LoadPatternCount);
            // A new pattern gets index 1 only when the pattern list is truly empty.
            Assert.Equal(1, api.EnsureLoadPattern("DEAD", "Dead"));
            Assert.False(ExplorerLists("C30"));
            Assert.Equal("", Myglobals.TheFileName);
            Assert.Equal("MIBEZO", main.Text);
        }

        [Fact]
        public void AProjectNamedOnTheCommandLineOpensAtStart()
        {
            string path = TempProject("start up.Amsf");
            api.AddJoint(1, 2, 3);
            Myglobals.TheFileName = path;
            main.SaveProjectFile(0);

            // ResolveStartupProjectPath is private and static on Program, so it is reached through
            // reflection.
            MethodInfo resolve = typeof(MainForm).Assembly.GetType("MIBEZO.Program")
                .GetMethod("ResolveStartupProjectPath", BindingFlags.Static | BindingFlags.NonPublic);
            // The path contains a space and is passed wrapped in quotes, as one command-line
            // argument.
            string resolved = (string)resolve.Invoke(null, new object[] { new[] { "\"" + path + "\"" } });
            using (var started = new MainForm(resolved))
            {
                // The main window opens it once shown, after the start-up notice.
                started.OpenStartupProject();

                Assert.Equal("MIBEZO - start up.Amsf", started.Text);
                // The project's single joint was saved at Z = 3, so reading 3.0 shows that the
                // file itself was opened.
                Assert.Equal(3.0, new AMSAPI(started).GetJointList().Single().Z);
            }
        }

        [Fact]
        public void UnlicensedSaveIsRefusedAndWritesNothing()
        {
            string path = TempProject("refused.Amsf");
            api.AddJoint(1, 2, 3);
            Myglobals.TheFileName = path;

            // SaveReal is called with no licence set up. AnswerMessageBox returns the text of the
            // message box that the call shows.
            string message = TestEnvironment.AnswerMessageBox(() => main.SaveReal(0));

            Assert.Contains(MIBEZO.Licensing.LicenseMessages.SaveBlocked(), message);
            Assert.Equal(0, main.theSaveIsDone);
            // The directory must hold no file at all, not even a partial one.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(path)));
        }

        [Fact]
        public void AnUnreadableProjectIsReportedAndTheWindowStays()
        {
            string path = TempProject("broken.Amsf");
            // A short text that the reader cannot take as a whole project.
            File.WriteAllText(path, "AMSF_PROJECT\n1\n1.0\nBLOCK:MODEL\n5\nC1\n");

            // File > Open with the name already chosen.
            string message = TestEnvironment.AnswerMessageBox(() => main.OpenProjectFile(0, path));

            Assert.Contains("could not be read", message);
            Assert.False(main.IsDisposed);
            // The file name and the title stay at the empty-project values, so the broken file was
            // not adopted.
            Assert.Equal("", Myglobals.TheFileName);
            Assert.Equal("MIBEZO", main.Text);
        }
    }
}
