/*
 * Exercises the frame and shell editing tools of the main window by driving its menus, dialogs and
 * mouse handlers as a user would. Each test opens a project in a using block and builds members
 * through AMSAPI, mostly with the Beams helper. It selects with a plan, elevation or 3D click,
 * runs an Edit or Draw command and reads the result back through StructuralModelAnalysisBridge or
 * the element stores. The order matters: the cutting edge, target or member to divide is selected
 * before the menu command, and the click that acts comes after it. Some tests set static switches
 * on AmsDraw and put them back in a finally block.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.PlanMouseTests;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Edit > Trim, Extend, Divide Frames, Divide Shells by Beams, Round Joint Coordinates, the
    /// groups, Draw on All Stories, and links and cables drawn in an elevation.
    /// </summary>
    public class EditFrameToolsTests
    {
        /// <summary>Beams 300 x 500 at level z, each from (x1, y1) to (x2, y2), added through the add-in API.</summary>
        static int Beams(MainForm main, double z, params double[] ends)
        {
            var api = new AMSAPI(main);
            int mat = api.EnsureMaterial("C25-E", 25000, 0.2, 2.5, 400, 500);
            int sec = api.EnsureFrameSection("B300x500-E", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
            // Ends are read in groups of four, and i + 3 < Length drops an incomplete last group.
            // Beams(main, 0) with no ends adds no frame but still returns the section number,
            // which the elevation tests use for their own columns.
            for (int i = 0; i + 3 < ends.Length; i += 4)
                api.AddFrame(api.AddJoint(ends[i], ends[i + 1], z, 0.01, false), api.AddJoint(ends[i + 2], ends[i + 3], z, 0.01, false), sec);
            // The section number goes back to the caller; the material number stays inside this
            // helper.
            return sec;
        }

        /// <summary>The plan ends of frame f as "x1,y1-x2,y2".</summary>
        static string Ends(int f)
        {
            // Frames are numbered from 1 in the order they were added, so frame 1 is the first
            // group of four ends given to Beams.
            int a = StructuralModelAnalysisBridge.GetFrameFirstJoint(f), b = StructuralModelAnalysisBridge.GetFrameSecondJoint(f);
            // Doubles are joined with their default formatting, so 4.0 prints as "4" and an end at
            // (4, 0) reads "4,0"; the expected strings depend on this. z is left out.
            return StructuralModelAnalysisBridge.GetX(a) + "," + StructuralModelAnalysisBridge.GetY(a) + "-"
                + StructuralModelAnalysisBridge.GetX(b) + "," + StructuralModelAnalysisBridge.GetY(b);
        }

        [Fact]
        public void TrimAtACrossingBeamAndExtendToAThird()
        {
            using (var main = ProjectAtLevel3())
            {
                // 1: (0,0)-(6,0); 2: (4,-2)-(4,2) across it; 3: (0,3)-(2,3); 4: (6,2)-(6,6).
                Beams(main, 3, 0, 0, 6, 0, 4, -2, 4, 2, 0, 3, 2, 3, 6, 2, 6, 6);
                // The assertion confirms that Beams added exactly one frame for each complete
                // group of four.
                Assert.Equal(4, StructuralModelAnalysisBridge.GetFrameCount());

                // Beam 2 cuts; a click on beam 1 at x = 5 takes the part beyond it.
                PlanClick(main, 4, 1.5);
                // Trim cuts with the current selection, so beam 2 has to be selected by the click
                // at (4, 1.5) before the command starts.
                Menu(main, "Edit", "Trim");
                PlanClick(main, 5, 0);
                // Frame 1 keeps its number and its first joint, and its second end moves to the
                // crossing at x = 4.
                Assert.Equal("0,0-4,0", Ends(1));

                // Beam 4 is the target; beam 3 clicked near its second end reaches it at (6, 3).
                Menu(main, "Select", "Select Tool");
                PlanClick(main, 6, 5);
                Menu(main, "Edit", "Extend");
                PlanClick(main, 1.8, 3);
                Menu(main, "Select", "Select Tool");
                Assert.Equal("0,3-6,3", Ends(3));
                // The edits set the changed-file flag to 1.
                Assert.Equal(1, Myglobals.TheFileIsChanged);
            }
        }

        [Fact]
        public void TrimAtAUShapedSlabThatTheBeamCrossesFourTimes()
        {
            using (var main = ProjectAtLevel3())
            {
                // 1: (0,0)-(10,0); a U-shaped slab whose outline it crosses at x = 1, 3, 7 and 9.
                Beams(main, 3, 0, 0, 10, 0);
                var api = new AMSAPI(main);
                // Slab property 1 gets its name and thickness. Slab.Number is raised to at least 1
                // so the property count covers it.
                var slab = SlabStoreAccess.EnsureSlab(1);
                slab.Name = "S20-E"; slab.Thickness = 0.2; slab.SlabThickness = 0.2;
                Slab.Number = Math.Max(Slab.Number, 1);
                // The corners are (x, y) pairs. The outline runs along y = -1 from x = 1 to 9, up
                // to y = 1, and down into a notch to y = -0.5 between x = 7 and 3. The beam on y =
                // 0 therefore crosses the edges at x = 9, 7, 3 and 1.
                var corners = new[] { 1, -1, 9, -1, 9, 1, 7, 1, 7, -0.5, 3, -0.5, 3, 1, 1, 1 };
                // Corner k is the pair 2k, 2k + 1, and every joint is at z = 3, on the beam's
                // level.
                int shell = api.AddShell(Enumerable.Range(0, 8).Select(k => api.AddJoint(corners[2 * k], corners[2 * k + 1], 3, 0.01, false)).ToArray(), ShellKind.Slab, 1);
                // Selecting the shell makes its outline the cutting edge for Trim.
                StructuralModelAnalysisBridge.SetShellSelected(shell, 1);

                // A click before the first crossing takes the part up to it.
                Menu(main, "Edit", "Trim");
                PlanClick(main, 0.5, 0);
                Menu(main, "Select", "Select Tool");
                // Only the piece from 0 to 1 goes. The crossings at 3, 7 and 9 leave the rest of
                // the beam whole.
                Assert.Equal("1,0-10,0", Ends(1));
            }
        }

        [Fact]
        public void ExtendClickedNearTheFarEndLengthensTheBeamTowardTheTarget()
        {
            using (var main = ProjectAtLevel3())
            {
                // 1: (0,3)-(2,3); 2: (6,2)-(6,6), the target.
                Beams(main, 3, 0, 3, 2, 3, 6, 2, 6, 6);

                // Beam 1 clicked near its first end still grows at its second end, toward beam 2.
                PlanClick(main, 6, 5);
                // Beam 2 is still selected from the click at (6, 5), so it is the target.
                Menu(main, "Edit", "Extend");
                PlanClick(main, 0.2, 3);
                Menu(main, "Select", "Select Tool");
                // Even though the click was near (0, 3), that end stays where it is and the second
                // end reaches x = 6.
                Assert.Equal("0,3-6,3", Ends(1));
            }
        }

        [Fact]
        public void DivideASixMetreBeamIntoThreeKeepingItsEndReleases()
        {
            using (var main = ProjectAtLevel3())
            {
                Beams(main, 3, 0, 0, 6, 0);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment33I(1, 1);
                StructuralModelAnalysisBridge.SetFrameReleaseMoment33J(1, 1);
                StructuralModelMutationService.CommitFrame(1);
                // The click at the middle of the beam selects it, and the later Divide Frames
                // commands act on it.
                PlanClick(main, 3, 0);

                // 0 parts divides nothing: the beam stays.
                MenuDialog<MainForm.DivideFramesDraft>(main, d => d.Parts = 0, true, "Edit", "Divide Frames...");
                Assert.Equal("0,0-6,0", Ends(1));

                // Three parts of a 6 m beam give division points at x = 2 and x = 4.
                MenuDialog<MainForm.DivideFramesDraft>(main, d => d.Parts = 3, true, "Edit", "Divide Frames...");
                // The pieces' frame numbers are not assumed. Their ends are sorted as strings and
                // compared to the three expected pieces.
                Assert.Equal(new[] { "0,0-2,0", "2,0-4,0", "4,0-6,0" }, Enumerable.Range(1, StructuralModelAnalysisBridge.GetFrameCount()).Select(Ends).OrderBy(e => e));
                // Single fails if no piece or more than one piece has the given ends.
                int first = Enumerable.Range(1, 3).Single(f => Ends(f) == "0,0-2,0"), last = Enumerable.Range(1, 3).Single(f => Ends(f) == "4,0-6,0");
                Assert.Equal(new[] { 1.0, -1.0, -1.0, 1.0 }, new[] { StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(first), StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(first),
                    StructuralModelAnalysisBridge.GetFrameReleaseMoment33I(last), StructuralModelAnalysisBridge.GetFrameReleaseMoment33J(last) });

                // Division points only: the first part stays whole with a point at its middle.
                PlanClick(main, 1, 0);
                MenuDialog<MainForm.DivideFramesDraft>(main, d => { d.Parts = 2; d.PointsOnly = true; }, true, "Edit", "Divide Frames...");
                // The frame count is still 3, so PointsOnly split nothing.
                Assert.Equal(3, StructuralModelAnalysisBridge.GetFrameCount());
                // The newest JointSEC entry, at index JointSEC.Number, holds the point at the
                // middle (1, 0, 3) and the frame it lies on.
                Assert.Equal((1.0, 0.0, 3.0, first), (JointSEC.XReal[JointSEC.Number], JointSEC.YReal[JointSEC.Number], JointSEC.ZReal[JointSEC.Number], JointSEC.Frame[JointSEC.Number]));
            }
        }

        [Fact]
        public void RoundJointCoordinatesToThreeDecimals()
        {
            using (var main = ProjectAtLevel3())
            {
                // The second end is at (2.0004, 1.0004). Rounding to three decimals makes it (2,
                // 1), which Ends prints without decimals.
                Beams(main, 3, 0, 0, 2.0004, 1.0004);
                MenuDialog<MainForm.RoundJointsDraft>(main, d => d.Decimals = 3, true, "Edit", "Round Joint Coordinates...");
                Assert.Equal("0,0-2,1", Ends(1));
            }
        }

        [Fact]
        public void ThreeFramesIntoAGroupAndOneOut()
        {
            using (var main = ProjectAtLevel3())
            {
                // The three beams form three sides of a 4 m square: (0,0)-(4,0), (4,0)-(4,4) and
                // (4,4)-(0,4).
                Beams(main, 3, 0, 0, 4, 0, 4, 0, 4, 4, 4, 4, 0, 4);
                // The call passes the second point (5, -1) as well as (-1, 5). The next check
                // relies on it having selected all three beams.
                PlanClick(main, -1, 5, MouseButtons.Left, null, 5, -1);
                Menu(main, "Edit", "Assign to Group");
                Assert.All(Enumerable.Range(1, 3), f => Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameGroup(f)));

                // A click at (2, 0) lies only on beam 1. The result { 0, 1, 1 } shows that Remove
                // from Group changed beam 1 alone.
                PlanClick(main, 2, 0);
                Menu(main, "Edit", "Remove from Group");
                Assert.Equal(new[] { 0, 1, 1 }, Enumerable.Range(1, 3).Select(StructuralModelAnalysisBridge.GetFrameGroup));
            }
        }

        [Fact]
        public void TheGroupsDialogAddsThreeFramesToAGroupAndRemovesOne()
        {
            using (var main = ProjectAtLevel3())
            {
                Beams(main, 3, 0, 0, 4, 0, 4, 0, 4, 4, 4, 4, 0, 4);
                PlanClick(main, -1, 5, MouseButtons.Left, null, 5, -1);
                // A group is added and radioButton1 is applied to group 1. GetFrameGroupNUM gives
                // a frame's group count, and GetFrameGroupIN(f, 1) gives its first group.
                GroupsDialog(main, true, "radioButton1");
                Assert.All(Enumerable.Range(1, 3), f => Assert.Equal((1, 1), (StructuralModelAnalysisBridge.GetFrameGroupNUM(f), StructuralModelAnalysisBridge.GetFrameGroupIN(f, 1))));

                PlanClick(main, 2, 0);
                // No new group is added this time. radioButton3 applied to group 1 takes it away
                // from beam 1 only, leaving its count at 0.
                GroupsDialog(main, false, "radioButton3");
                Assert.Equal(new[] { 0, 1, 1 }, Enumerable.Range(1, 3).Select(StructuralModelAnalysisBridge.GetFrameGroupNUM));
                // The group-assign flag is back to 0 once the dialog has closed.
                Assert.Equal(0, Myglobals.IsGroupAssign);
            }
        }

        [Fact]
        public void DeletingGroupOneKeepsABeamInItsOtherGroup()
        {
            using (var main = ProjectAtLevel3())
            {
                Beams(main, 3, 0, 0, 4, 0);
                // The dialog's buttons and grid are non-public instance fields, so reflection
                // reads them by their field names.
                Func<Define_Groups, string, object> field = (f, name) => typeof(Define_Groups).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f);
                AnswerDialog<Define_Groups>(() => Menu(main, "Define", "Groups..."), f =>
                {
                    // Three presses of button1 add groups, so groups 1 and 3 exist when the beam
                    // is placed in them below. button3 then closes the dialog.
                    for (int i = 0; i < 3; i++) ((Button)field(f, "button1")).PerformClick();
                    ((Button)field(f, "button3")).PerformClick();
                }, true);
                // The beam is in groups 1 and 3; deleting group 1 makes group 3 the new group 2.
                StructuralModelAnalysisBridge.SetFrameGroupNUM(1, 2);
                StructuralModelAnalysisBridge.SetFrameGroupIN(1, 1, 1);
                StructuralModelAnalysisBridge.SetFrameGroupIN(1, 2, 3);
                AnswerDialog<Define_Groups>(() => Menu(main, "Define", "Groups..."), f =>
                {
                    var grid = (DataGridView)field(f, "dataGridView2");
                    // Row 1 of dataGridView2 is group 1 here, since its deletion turns group 3
                    // into group 2.
                    grid.CurrentCell = grid.Rows[1].Cells[1];
                    ((Button)field(f, "button2")).PerformClick();
                    ((Button)field(f, "button3")).PerformClick();
                }, true);
                // The beam is left with a single group, numbered 2.
                Assert.Equal((1, 2), (StructuralModelAnalysisBridge.GetFrameGroupNUM(1), StructuralModelAnalysisBridge.GetFrameGroupIN(1, 1)));
            }
        }

        /// <summary>Assign > Groups...: (a new group added first,) group 1 picked, the option checked, OK.</summary>
        static void GroupsDialog(MainForm main, bool addGroup, string option)
        {
            // This is the same reflective field lookup as in
            // DeletingGroupOneKeepsABeamInItsOtherGroup.
            Func<Define_Groups, string, object> field = (f, name) => typeof(Define_Groups).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f);
            AnswerDialog<Define_Groups>(() => Menu(main, "Assign", "Groups..."), f =>
            {
                // The first call adds a group to pick. The second call passes false and reuses the
                // group 1 that already exists.
                if (addGroup) ((Button)field(f, "button1")).PerformClick();
                var grid = (DataGridView)field(f, "dataGridView2");
                // Making row 1, column 1 the current cell picks group 1 for the option that is
                // checked next.
                grid.CurrentCell = grid.Rows[1].Cells[1];
                ((RadioButton)field(f, option)).Checked = true;
                ((Button)field(f, "button3")).PerformClick();
            }, true);
        }

        [Fact]
        public void ASlabWithABeamAcrossIsDividedIntoTwo()
        {
            using (var main = ProjectAtLevel3())
            {
                var api = new AMSAPI(main);
                // Four beams close the 4 m square, and a fifth runs across it from (2, 0) to (2,
                // 4).
                Beams(main, 3, 0, 0, 4, 0, 4, 0, 4, 4, 4, 4, 0, 4, 0, 4, 0, 0, 2, 0, 2, 4);
                Menu(main, "Draw", "Draw Floor/Wall");
                // The last click repeats the first corner (0, 0).
                Clicks(main, 0, 0, 4, 0, 4, 4, 0, 4, 0, 0);
                Menu(main, "Select", "Select Tool");
                Assert.Single(api.GetShellList());

                Menu(main, "Edit", "Divide Shells by Beams");
                // Each shell is reduced to its distinct joint x values, sorted, so the two halves
                // read "0,2" and "2,4" whatever their shell numbers.
                var xs = api.GetShellList().Select(s => string.Join(",", s.Joints.Select(j => StructuralModelAnalysisBridge.GetX(j)).Distinct().OrderBy(x => x))).OrderBy(x => x);
                Assert.Equal(new[] { "0,2", "2,4" }, xs);
            }
        }

        [Fact]
        public void TheClassicDivisionSplitsASlabWhoseEdgesAreNotRoundNumbers()
        {
            using (var main = ProjectAtLevel3())
            {
                // A 4 m slab from y = 1/3 to 10/3 and a beam across it at x = 2. The beam's ends,
                // rounded to (2, 0.3333) and (2, 3.3333), meet the slab edges within the tolerance.
                double low = 1.0 / 3, high = 10.0 / 3;
                // The beam runs across the slab at x = 2, from one y edge to the other.
                Beams(main, 3, 2, low, 2, high);
                var api = new AMSAPI(main);
                var slab = SlabStoreAccess.EnsureSlab(1);
                slab.Name = "S20-E"; slab.Thickness = 0.2; slab.SlabThickness = 0.2;
                Slab.Number = Math.Max(Slab.Number, 1);
                var corners = new[] { 0, low, 4, low, 4, high, 0, high };
                int shell = api.AddShell(Enumerable.Range(0, 4).Select(k => api.AddJoint(corners[2 * k], corners[2 * k + 1], 3, 0.01, false)).ToArray(), ShellKind.Slab, 1);
                // Its envelope, which keeps the beam pieces that reach the slab, is its corners.
                for (int k = 0; k < 4; k++)
                {
                    // Envelope points are numbered from 1, so corner k goes to point k + 1.
                    StructuralModelAnalysisBridge.SetShellEnvelpoX(shell, k + 1, corners[2 * k]);
                    StructuralModelAnalysisBridge.SetShellEnvelpoY(shell, k + 1, corners[2 * k + 1]);
                }

                // With the collect switch on and a fresh list supplied, the assertion reads the
                // divided rings from DivideCollectedRings after the call.
                AmsDraw.DivideCollectRingsOnly = true;
                AmsDraw.DivideCollectedRings = new System.Collections.Generic.List<double[][]>();
                // The finally block turns the switch off and clears the list even when the
                // assertion fails, so later tests see the default state.
                try
                {
                    AmsDraw.DivideShellsByBeams01(shell, 1);
                    // x values are rounded to 6 decimals before Distinct, so values that differ
                    // only by floating-point noise count as one.
                    var xs = AmsDraw.DivideCollectedRings.Select(r => string.Join(",", r.Select(p => Math.Round(p[0], 6)).Distinct().OrderBy(x => x))).OrderBy(x => x);
                    Assert.Equal(new[] { "0,2", "2,4" }, xs);
                }
                finally { AmsDraw.DivideCollectRingsOnly = false; AmsDraw.DivideCollectedRings = null; }
            }
        }

        [Fact]
        public void ASlabDrawnOnAllStoriesOfAThreeStoryModel()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                // Three 3 m stories from base 0 put the floor levels at z = 3, 6 and 9.
                api.SetStories(0, new[] { new StoryDefinition("Story1", 3), new StoryDefinition("Story2", 3), new StoryDefinition("Story3", 3) });
                Myglobals.SelectedStory = 1;
                Menu(main, "View", "Story Up");
                Menu(main, "Draw", "Draw on All Stories");
                // The menu item is checked once the toggle is on, and the slab outline drawn next
                // is copied to every story.
                Assert.True(MenuItem(main, "Draw", "Draw on All Stories").Checked);
                Menu(main, "Draw", "Draw Floor/Wall");
                Clicks(main, 0, 0, 4, 0, 4, 4, 0, 4, 0, 0);
                Menu(main, "Select", "Select Tool");
                // Single fails unless each shell's joints share one z. The sorted values 3, 6 and
                // 9 show one slab on each story.
                Assert.Equal(new[] { 3.0, 6.0, 9.0 }, api.GetShellList().Select(s => s.Joints.Select(StructuralModelAnalysisBridge.GetZ).Distinct().Single()).OrderBy(z => z));
            }
        }

        [Fact]
        public void ALinkAndACableDrawnInAnElevation()
        {
            using (var main = NewProject())
            {
                var api = new AMSAPI(main);
                api.SetStories(0, new[] { new StoryDefinition("Story1", 3) });
                api.EnsureCableSection("CS-E", 1e-3, 1.6e11, 100, 0.04);
                // Columns at A-1 (0, 0) and A-2 (0, 5), grid A along x = 0.
                int sec = Beams(main, 0);
                // Each column runs from z = 0 to z = 3 at its grid intersection.
                int a1 = api.AddJoint(0, 0, 0, 0.01, false), a1t = api.AddJoint(0, 0, 3, 0.01, false);
                int a2 = api.AddJoint(0, 5, 0, 0.01, false), a2t = api.AddJoint(0, 5, 3, 0.01, false);
                api.AddFrame(a1, a1t, sec);
                api.AddFrame(a2, a2t, sec);
                ElevationA(main);

                Menu(main, "Draw", "Draw Link");
                // The link goes from the foot of A-1 to the top of A-2.
                ElevClicks(main, a1, a2t);
                Menu(main, "Draw", "Draw Cable");
                // The cable is the other diagonal, from the foot of A-2 to the top of A-1.
                ElevClicks(main, a2, a1t);
                Menu(main, "Select", "Select Tool");

                Assert.Equal(1, LinkElementStoreAccess.Count);
                Assert.True(LinkElementStoreAccess.TryGet(1, out var link));
                // The first clicked joint becomes JointI and the second JointJ.
                Assert.Equal(new[] { a1, a2t }, new[] { link.JointI, link.JointJ });
                var cable = Assert.Single(CableStore.All());
                Assert.Equal(new[] { a2, a1t }, new[] { cable.JointI, cable.JointJ });
            }
        }

        /// <summary>Left clicks on the shown elevation at the given joints.</summary>
        static void ElevClicks(MainForm main, params int[] joints)
        {
            // Only mouse-down is sent, at the joint's display elevation position rounded to whole
            // pixels. ElevClick, by contrast, sends both down and up.
            foreach (int j in joints)
                main.DocumentView_ElevMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1,
                    (int)Math.Round(StructuralModelAnalysisBridge.GetDisplayElevX(j)), (int)Math.Round(StructuralModelAnalysisBridge.GetDisplayElevY(j)), 0));
        }

        /// <summary>Grid A along x = 0 (lines 1 and 2 at y = 0 and 5) and the elevation along it shown.</summary>
        static void ElevationA(MainForm main)
        {
            AnswerDialog<GridSystemsForm>(() => Menu(main, "Define", "Grid Systems..."), f =>
            {
                // The first table takes the x lines and the second the y lines, in the order
                // Controls lists them.
                DataGridView[] tables = f.Controls.OfType<DataGridView>().ToArray();
                tables[0].Rows.Add("A", "0");
                tables[1].Rows.Add("1", "0");
                tables[1].Rows.Add("2", "5");
                ((Button)f.AcceptButton).PerformClick();
            }, true);
            // Grid A, at x = 0, is the only x line, and the new elevation view is opened after the
            // grid is accepted.
            Menu(main, "View", "New Elevation View");
        }

        /// <summary>A left click (down, up) on the shown elevation at a model point.</summary>
        static void ElevClick(MainForm main, double x, double y, double z)
        {
            // getElevationPoint leaves the screen position in AmsDraw.Xdouble and Ydouble, which
            // are read right away. The same event is then used for both mouse-down and mouse-up.
            AmsDraw.getElevationPoint(x, y, z);
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(AmsDraw.Xdouble), (int)Math.Round(AmsDraw.Ydouble), 0);
            main.DocumentView_ElevMouseDown(null, e);
            main.DocumentView_ElevMouseUp(null, e);
        }

        [Fact]
        public void TrimInAnElevation()
        {
            using (var main = NewProject())
            {
                new AMSAPI(main).SetStories(0, new[] { new StoryDefinition("Story1", 3) });
                // 1: a beam along A at 1.5 m from y = 0 to 8; 2: the column at A-2 across it.
                int sec = Beams(main, 0);
                var api = new AMSAPI(main);
                // The beam runs along grid A at z = 1.5, from y = 0 to y = 8.
                api.AddFrame(api.AddJoint(0, 0, 1.5, 0.01, false), api.AddJoint(0, 8, 1.5, 0.01, false), sec);
                // The column at y = 5 crosses the beam at (0, 5, 1.5).
                api.AddFrame(api.AddJoint(0, 5, 0, 0.01, false), api.AddJoint(0, 5, 3, 0.01, false), sec);
                ElevationA(main);

                // The click at z = 2.5 is on the column and away from the beam, so it selects the
                // column as the cutting edge.
                ElevClick(main, 0, 5, 2.5);
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(2));
                Menu(main, "Edit", "Trim");
                // y = 6.5 lies beyond the crossing at y = 5, so the piece from 5 to 8 is cut off.
                ElevClick(main, 0, 6.5, 1.5);
                Menu(main, "Select", "Select Tool");
                var end = api.GetJointCoordinates(StructuralModelAnalysisBridge.GetFrameSecondJoint(1));
                // Rounding to 6 decimals keeps tiny offsets out of the comparison with (0, 5,
                // 1.5).
                Assert.Equal((0.0, 5.0, 1.5), (Math.Round(end.Item1, 6), Math.Round(end.Item2, 6), Math.Round(end.Item3, 6)));
            }
        }

        [Fact]
        public void TrimInThe3DView()
        {
            using (var main = ProjectAtLevel3())
            {
                Beams(main, 3, 0, 0, 6, 0, 4, -2, 4, 2);
                var tab = main.OpenDocumentView(ViewKind.View3D);
                // DoEvents lets the new tab handle its pending messages before the camera is set.
                Application.DoEvents();
                // Fixed angles, zoom and origin are stored in Myglobals and captured into the
                // tab's session, which gives TabClick a known projection.
                MIBEZO.Classes.View3D.View3DOrbitCamera.ApplyAngles(30, 50);
                Myglobals.Zoom3d = 0.5;
                Myglobals.startX3d = 400;
                Myglobals.startY3d = 400;
                tab.Session.CaptureFromMyglobals();

                // The click at (4, 1.5, 3) selects beam 2 as the cutting edge.
                TabClick(tab, 4, 1.5, 3);
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameSelected(2));
                Menu(main, "Edit", "Trim");
                TabClick(tab, 5, 0, 3);
                Menu(main, "Select", "Select Tool");
                var end = new AMSAPI(main).GetJointCoordinates(StructuralModelAnalysisBridge.GetFrameSecondJoint(1));
                // The second joint of frame 1 ends at the crossing (4, 0, 3).
                Assert.Equal((4.0, 0.0, 3.0), (Math.Round(end.Item1, 6), Math.Round(end.Item2, 6), Math.Round(end.Item3, 6)));
            }
        }

        /// <summary>A left click (move, down, up) on the 3D tab at the pixels it shows the model point at.</summary>
        static void TabClick(ViewportControl tab, double x, double y, double z)
        {
            float sx, sy;
            // The shared camera is applied to AmsDraw before Get3DCoordinateF projects the model
            // point into the pixels sx, sy.
            MIBEZO.Classes.View3D.ViewCamera3D.Shared.ApplyToAmsDraw();
            AmsDraw.Get3DCoordinateF(x, y, z, out sx, out sy);
            var e = new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(sx), (int)Math.Round(sy), 0);
            // Control's protected OnMouseMove, OnMouseDown and OnMouseUp are invoked by reflection
            // on the overlay box, in the order a real click raises them.
            foreach (string handler in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tab.OverlayBox, new object[] { e });
            Application.DoEvents();
        }
    }
}
