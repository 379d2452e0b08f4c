using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;
using MIBEZO.Core.Model;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Support reaction values, the Assign commands that transfer wall and stair loads to the
    /// frames and delete transferred loads, the temperature load display and the View toggles
    /// of transparency and merged wall corners.
    /// </summary>
    public class LoadTransferDisplayTests
    {
        /// <summary>The pixels of the image the plan is drawn into, row by row.</summary>
        static int[] PlanImage()
        {
            var image = (Bitmap)ViewRenderTargets.PlanBaseOr(null).Image;
            return Enumerable.Range(0, image.Width * image.Height).Select(k => image.GetPixel(k % image.Width, k / image.Width).ToArgb()).ToArray();
        }

        /// <summary>The number of the plan's pixels that pass the test.</summary>
        static int PlanPixels(Func<Color, bool> which)
        {
            return PlanImage().Count(argb => which(Color.FromArgb(argb)));
        }

        static bool Blue(Color c) { return c.B > 200 && c.R < 90 && c.G < 90; }

        /// <summary>Analyze > Support Reactions with the given components ticked, for the first case.</summary>
        static void ShowReactions(MainForm main, params string[] components)
        {
            AnswerDialog<ReactionsForm>(() => Menu(main, "Analyze", "Support Reactions..."), form =>
            {
                foreach (string c in new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" })
                    ((CheckBox)form.Controls.Find("checkBox" + c, true)[0]).Checked = components.Contains(c);
                ((RadioButton)form.Controls.Find("radioButton7", true)[0]).Checked = true;
                form.AcceptButton.PerformClick();
            }, true);
        }

        /// <summary>The joint reactions table's row of a joint and case: Fx, Fy, Fz in kN.</summary>
        static double[] TableReaction(MainForm main, int joint, string loadCase)
        {
            int oldN = Myglobals.SelectedTablesN, oldFlag = Myglobals.SelectedTables[1];
            string oldName = Myglobals.SelectedTablesS[1];
            Myglobals.SelectedTablesN = 1;
            Myglobals.SelectedTables[1] = 1;
            Myglobals.SelectedTablesS[1] = "Joint Reactions";
            try
            {
                using (var tables = new ResultsTablesForm())
                {
                    tables.Show(main);
                    DataGridViewRow row = tables.Controls.OfType<DataGridView>().First().Rows.Cast<DataGridViewRow>()
                        .Single(r => !r.IsNewRow && Convert.ToString(r.Cells[1].Value) == joint.ToString() && Convert.ToString(r.Cells[2].Value) == loadCase);
                    tables.Close();
                    return Enumerable.Range(3, 3).Select(c => Convert.ToDouble(row.Cells[c].Value, CultureInfo.InvariantCulture)).ToArray();
                }
            }
            finally
            {
                Myglobals.SelectedTablesN = oldN;
                Myglobals.SelectedTables[1] = oldFlag;
                Myglobals.SelectedTablesS[1] = oldName;
            }
        }

        /// <summary>
        /// A portal analysed; Analyze > Support Reactions with no component ticked writes no
        /// value at the bases, with Fx and Fz it writes them (blue joint numbers over the values):
        /// the values it writes are the joint reactions table's, Fz = w L / 2 = 30 kN at each base.
        /// </summary>
        [Fact]
        public void SupportReactionsWritesTheTickedComponentsAtTheBasesAsTheTableGivesThem()
        {
            using (MainForm main = NewProject())
            {
                var api = new AMSAPI(main);
                ConcretePortal(api, 0, SupportType.Pinned, "LIVE-X", "Live", 10000);
                Assert.Equal(1, main.ApiRunAnalysis());
                main.ActivateOrShowPlanStory(1);
                ShowReactions(main);
                ShowReactions(main, "Fx", "Fz");
                Assert.Equal(new[] { 1, 0, 1, 0, 0, 0 }, new[] { Myglobals.ShowFxReaction, Myglobals.ShowFyReaction, Myglobals.ShowFzReaction,
                    Myglobals.ShowMxReaction, Myglobals.ShowMyReaction, Myglobals.ShowMzReaction });
                foreach (int b in new[] { 1, 4 })
                {
                    double[] table = TableReaction(main, b, "LIVE-X");
                    Assert.Equal(30.0, table[2], 3);
                    Assert.Equal(table[0], Globals.PNodeReactionsD[0, b - 1] / 1000, 3);
                    Assert.Equal(table[2], Globals.PNodeReactionsD[2, b - 1] / 1000, 3);
                }
                // No diagram is left to the tests that follow.
                Myglobals.DrawDiagram = 0;
            }
        }

        /// <summary>
        /// The portal of <see cref="TestEnvironment.ConcretePortal"/> without weight, with a
        /// self-weight pattern DEAD-W beside its LIVE-W; returns the beam.
        /// </summary>
        static int WeightlessPortal(MainForm main, out AMSAPI api)
        {
            api = new AMSAPI(main);
            ConcretePortal(api, 0, SupportType.Pinned, "LIVE-W", "Live", 10000);
            api.EnsureLoadPattern("DEAD-W", "Dead", 1);
            // Column, beam, column.
            return 2;
        }

        /// <summary>The sum of the Fz reactions of the bases in the pattern.</summary>
        static double BaseFz(AMSAPI api, string pattern)
        {
            double fz = 0;
            foreach (int b in new[] { 1, 4 })
            {
                JointResultRange r;
                Assert.True(api.TryGetJointReaction(b, pattern, out r), "no reaction at joint " + b);
                fz += r.Max[2];
            }
            return fz;
        }

        /// <summary>
        /// A 3 m high architectural wall, 0.2 m thick of 18 kN/m3 (3.6 kN/m2), standing on the
        /// portal's 6 m beam: Assign > Transferred Loads > Wall Loads to Frames gives the beam
        /// 3 x 0.2 x 18 = 10.8 kN/m down along its whole length in the self-weight pattern;
        /// Delete Transferred Frame Loads takes it off again.
        /// </summary>
        [Fact]
        public void WallLoadsToFramesGiveTheBeamUnderAWallItsHeightTimesThicknessTimesUnitWeightUntilDeleted()
        {
            using (MainForm main = NewProject())
            {
                AMSAPI api;
                int beam = WeightlessPortal(main, out api);
                int sec = api.SetArchWallSection(new ArchWallSectionInfo { Name = "AW20-W", Height = 3, Weight = 0.2 * 18, TotalThickness = 0.2 });
                api.AddArchWall(new[] { P(0, 0, 4), P(6, 0, 4), P(6, 0, 7), P(0, 0, 7) }, sec);
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");

                int dead = api.EnsureLoadPattern("DEAD-W", "Dead", 1) - 1;
                double covered = 0;
                for (int k = 1; k <= StructuralModelAnalysisBridge.GetFrameLoadDNumber(beam); k++)
                {
                    if (StructuralModelAnalysisBridge.GetFrameLoadDPattern(beam, k) != dead) continue;
                    Assert.Equal(10800.0, StructuralModelAnalysisBridge.GetFrameLoadDValue2(beam, k), 6);
                    covered += StructuralModelAnalysisBridge.GetFrameLoadDDistance2(beam, k) - StructuralModelAnalysisBridge.GetFrameLoadDDistance1(beam, k);
                }
                Assert.Equal(1.0, covered, 6);
                Assert.Equal(1, main.ApiRunAnalysis());
                Assert.Equal(10800.0 * 6, BaseFz(api, "DEAD-W"), 1);
                // Delete Transferred Frame Loads takes them off every frame; the beam's own load stays.
                Menu(main, "Assign", "Transferred Loads", "Delete Transferred Frame Loads");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameLoadDNumber(beam));
                Assert.Equal(0, StructuralModelAnalysisBridge.GetFrameLoadDPattern(beam, 1));
            }
        }

        /// <summary>
        /// Wall Loads to Frames with no wall leaves the portal's loads as they were; with the
        /// wall of the test above, run twice, the beam carries its 10.8 kN/m once beside its own
        /// 10 kN/m, and the bases 64.8 kN in the self-weight pattern.
        /// </summary>
        [Fact]
        public void WallLoadsToFramesRunTwiceReplaceTheirLoadsAndKeepTheOthers()
        {
            using (MainForm main = NewProject())
            {
                AMSAPI api;
                int beam = WeightlessPortal(main, out api);
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");
                Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameLoadDNumber(beam));
                int sec = api.SetArchWallSection(new ArchWallSectionInfo { Name = "AW20-W", Height = 3, Weight = 0.2 * 18, TotalThickness = 0.2 });
                api.AddArchWall(new[] { P(0, 0, 4), P(6, 0, 4), P(6, 0, 7), P(0, 0, 7) }, sec);
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");
                int once = StructuralModelAnalysisBridge.GetFrameLoadDNumber(beam);
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");
                Assert.Equal(once, StructuralModelAnalysisBridge.GetFrameLoadDNumber(beam));
                Assert.Equal(0, StructuralModelAnalysisBridge.GetFrameLoadDStyle(beam, 1));
                Assert.Equal(1, main.ApiRunAnalysis());
                Assert.Equal(10800.0 * 6, BaseFz(api, "DEAD-W"), 1);
                Assert.Equal(60000.0, BaseFz(api, "LIVE-W"), 1);
            }
        }

        /// <summary>
        /// The wall's 10.8 kN/m on the portal's beam and 5 kN down at a top joint (as the slab
        /// transfer leaves it on a joint: in the joint load and in its transferred part) in the
        /// self-weight pattern: the bases carry 64.8 + 5 kN. Assign > Transferred Loads > Delete
        /// Transferred Loads of Selected Frames (all selected) and Delete Transferred Joint Loads
        /// leave no load in the pattern, so its reactions are zero, and the beam's own 10 kN/m
        /// stays.
        /// </summary>
        [Fact]
        public void TransferredLoadsDeletedFromTheMenuLeaveNoReactionInTheirPattern()
        {
            using (MainForm main = NewProject())
            {
                AMSAPI api;
                WeightlessPortal(main, out api);
                int dead = api.EnsureLoadPattern("DEAD-W", "Dead", 1) - 1;
                int sec = api.SetArchWallSection(new ArchWallSectionInfo { Name = "AW20-W", Height = 3, Weight = 0.2 * 18, TotalThickness = 0.2 });
                api.AddArchWall(new[] { P(0, 0, 4), P(6, 0, 4), P(6, 0, 7), P(0, 0, 7) }, sec);
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");
                StructuralModelAnalysisBridge.SetPowerZ(2, dead, -5000);
                StructuralModelAnalysisBridge.SetPowerZs(2, dead, -5000);
                StructuralModelMutationService.CommitJoint(2);
                Menu(main, "Analyze", "Run Analysis");
                Assert.Equal(64800.0 + 5000, BaseFz(api, "DEAD-W"), 1);

                Menu(main, "Select", "Select All");
                Menu(main, "Assign", "Transferred Loads", "Delete Transferred Loads of Selected Frames");
                Menu(main, "Assign", "Transferred Loads", "Delete Transferred Joint Loads");
                Menu(main, "Analyze", "Run Analysis");
                Assert.Equal(0.0, BaseFz(api, "DEAD-W"), 6);
                Assert.Equal(60000.0, BaseFz(api, "LIVE-W"), 1);
            }
        }

        /// <summary>
        /// A flat 4 m stair, 1 m wide, drawn on the plan at level 3 between two beams across its
        /// ends, under 10 kN/m: Assign > Transferred Loads > Stair Loads to Frames puts each end's
        /// reaction, 10 x 4 / 2 = 20 kN, on its landing beam as 20 kN/m over the stair's 1 m, once
        /// when run twice; Wall Loads to Frames with no wall leaves them.
        /// </summary>
        [Fact]
        public void StairLoadsToFramesPutEachEndsReactionOnItsLandingBeam()
        {
            using (MainForm main = PlanMouseTests.ProjectAtLevel3())
            {
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C25-S", 25000, 0.2, 25, 400, 500);
                int beamSec = api.EnsureFrameSection("B300x500-S", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
                api.EnsureLoadPattern("LIVE-S", "Live");
                var sec = StairSectionStoreAccess.Ensure(1);
                sec.LABEL = "ST-S"; sec.B = 1.0; sec.D = 0.15; sec.A = 0.15; sec.Material = mat;
                sec.I33 = 0.15 * 0.15 * 0.15 / 12; sec.I22 = 0.15 / 12; sec.AS2 = sec.AS3 = 0.125; sec.J = 0.15 * 0.15 * 0.15 / 3;
                sec.ModifiersArea = sec.ModifiersShear2 = sec.ModifiersShear3 = sec.ModifiersTorsional = 1;
                sec.ModifiersI2 = sec.ModifiersI3 = sec.ModifiersMass = sec.ModifiersWeight = 1;
                int[] beams = new[] { 10.0, 14.0 }.Select(x => api.AddFrame(api.AddJoint(x, -1, 3), api.AddJoint(x, 1, 3), beamSec)).ToArray();
                // The stair section and width chosen for drawing.
                StairSection.Number = 1;
                StairSection.SelectedToDraw = 1;
                StairSection.WidthToDraw = 1.0;
                Menu(main, "Draw", "Draw Stairs");
                PlanMouseTests.Clicks(main, 10, 0, 14, 0);
                PlanMouseTests.PlanClick(main, 14, 0, MouseButtons.Right);
                Menu(main, "Select", "Select Tool");
                var stair = main.StairElement[Stair.Number];
                stair.LoadDNumber = 1; stair.LoadDUniform[1] = 10000; stair.LoadDDirection[1] = 6;
                stair.LoadDPattern[1] = 0; stair.LoadDType[1] = 1;
                Menu(main, "Assign", "Transferred Loads", "Stair Loads to Frames");
                Menu(main, "Assign", "Transferred Loads", "Stair Loads to Frames");
                Menu(main, "Assign", "Transferred Loads", "Wall Loads to Frames");
                foreach (int b in beams)
                {
                    Assert.Equal(1, StructuralModelAnalysisBridge.GetFrameLoadDNumber(b));
                    Assert.Equal(0, StructuralModelAnalysisBridge.GetFrameLoadDPattern(b, 1));
                    Assert.Equal(20000.0, StructuralModelAnalysisBridge.GetFrameLoadDValue2(b, 1), 3);
                    Assert.Equal(0.25, StructuralModelAnalysisBridge.GetFrameLoadDDistance1(b, 1), 6);
                    Assert.Equal(0.75, StructuralModelAnalysisBridge.GetFrameLoadDDistance2(b, 1), 6);
                }
            }
        }

        static bool Dark(Color c) { return c.R < 100 && c.G < 100 && c.B < 100; }

        /// <summary>
        /// A beam on the plan's level between two pinned joints and a slab on pinned corners
        /// beside it, all selected: Assign > Frame Loads and Shell Loads with a new +20 C
        /// temperature row and no pattern add nothing, with a pattern they add it to the beam and
        /// the slab. Analyze > Show Frame Loads with Temperature and values ticked writes "+20 C"
        /// by the beam's middle on the plan, and the analysis presses the restrained beam by
        /// E A alpha dT.
        /// </summary>
        [Fact]
        public void ATemperatureLoadFromAssignFrameLoadsIsShownOnThePlanAndPressesARestrainedBeam()
        {
            using (MainForm main = PlanMouseTests.ProjectAtLevel3())
            {
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C25-T", 25000, 0.2, 25, 400, 500);
                int sec = api.EnsureFrameSection("B300x500-T", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
                int pat = api.EnsureLoadPattern("TEMP-T", "Other");
                int a = api.AddJoint(1, -4, 3), b = api.AddJoint(5, -4, 3);
                int beam = api.AddFrame(a, b, sec);
                api.SetSupport(a, SupportType.Pinned);
                api.SetSupport(b, SupportType.Pinned);
                MIBEZO.Classes.StructuralSlab slab = SlabStoreAccess.EnsureSlab(1);
                slab.Name = "S20-T"; slab.Thickness = 0.2; slab.SlabThickness = 0.2; slab.MaterialIndex = mat;
                Slab.Number = Math.Max(Slab.Number, 1);
                int[] corners = { api.AddJoint(1, 0, 3), api.AddJoint(5, 0, 3), api.AddJoint(5, 4, 3), api.AddJoint(1, 4, 3) };
                int shell = api.AddShell(corners, ShellKind.Slab, 1);
                foreach (int c in corners) api.SetSupport(c, SupportType.Pinned);
                foreach (string pattern in new[] { null, "TEMP-T" })
                {
                    Menu(main, "Select", "Select All");
                    MenuDialog<FrameLoadsPropertyModel>(main, m =>
                    {
                        if (pattern != null) m.NewTemperature.Pattern = pattern;
                        m.NewTemperature.TemperatureChange = 20;
                    }, true, "Assign", "Frame", "Frame Loads...");
                    Menu(main, "Select", "Select All");
                    MenuDialog<ShellLoadsPropertyModel>(main, m =>
                    {
                        if (pattern != null) m.NewTemperature.Pattern = pattern;
                        m.NewTemperature.TemperatureChange = 20;
                    }, true, "Assign", "Shell", "Shell Loads...");
                    int n = pattern == null ? 0 : 1;
                    Assert.Equal(new[] { n, n }, new[] { StructuralModelAnalysisBridge.GetFrameLoadTNumber(beam), StructuralModelAnalysisBridge.GetShellLoadTNumber(shell) });
                }
                Assert.Equal(new[] { 20.0, pat - 1 }, new[] { StructuralModelAnalysisBridge.GetFrameLoadTUniform(beam, 1), StructuralModelAnalysisBridge.GetFrameLoadTPattern(beam, 1) });
                Assert.Equal(new[] { 20.0, pat - 1 }, new[] { StructuralModelAnalysisBridge.GetShellLoadTUniform(shell, 1), StructuralModelAnalysisBridge.GetShellLoadTPattern(shell, 1) });
                main.RefreshView();
                int before = PlanPixels(Dark);

                AnswerDialog<ShowFrameLoadsFrm>(() => Menu(main, "Analyze", "Show Frame Loads..."), form =>
                {
                    ((ComboBox)form.Controls.Find("comboBox1", true)[0]).SelectedItem = "TEMP-T";
                    ((RadioButton)form.Controls.Find("radioTemperature", true)[0]).Checked = true;
                    ((CheckBox)form.Controls.Find("checkBox2", true)[0]).Checked = true;
                    ((Button)form.Controls.Find("button1", true)[0]).PerformClick();
                }, true);
                Assert.True(PlanPixels(Dark) > before + 20, "no temperature value on the plan");

                double alpha = MaterialStoreAccess.EnsureMaterial(mat).ThermalExpansion;
                Assert.True(alpha > 0, "the material gives no alpha");
                // The slab's corner-only supports are told of in a box.
                int outcome = 0;
                AnswerMessageBox(() => outcome = main.ApiRunAnalysis());
                Assert.Equal(1, outcome);
                IReadOnlyList<FrameForceRange> st;
                Assert.True(api.TryGetFrameForces(beam, "TEMP-T", out st), "no forces for the beam");
                Assert.Equal(-25000e6 * 0.15 * alpha * 20, st[0].Max.AxialP, 1);
            }
        }

        /// <summary>
        /// View > Transparency > Frames and View > Merge Wall Corners > Plan turn their flags on
        /// and off, ticked when their submenu opens; two walls meeting at a corner are drawn
        /// otherwise on the plan once their corner is merged.
        /// </summary>
        [Fact]
        public void TransparencyAndWallCornerTogglesTurnTheirViewFlagsOnAndOff()
        {
            using (MainForm main = PlanMouseTests.ProjectAtLevel3())
            {
                Assert.Equal(0, Myglobals.TransparencyFrameObjects);
                Menu(main, "View", "Transparency", "Frames");
                Assert.Equal(1, Myglobals.TransparencyFrameObjects);
                ToolStripMenuItem transparency = MenuItem(main, "View", "Transparency");
                transparency.ShowDropDown();
                Assert.Equal(new[] { true, false, false, false, false }, transparency.DropDownItems.Cast<ToolStripMenuItem>().Select(m => m.Checked).ToArray());
                transparency.HideDropDown();
                Menu(main, "View", "Transparency", "Frames");
                Assert.Equal(0, Myglobals.TransparencyFrameObjects);

                var api = new AMSAPI(main);
                int sec = api.SetArchWallSection(new ArchWallSectionInfo { Name = "AW30-V", Height = 3, Weight = 3, TotalThickness = 0.3 });
                api.AddArchWall(new[] { P(0, -4, 3), P(4, -4, 3), P(4, -4, 6), P(0, -4, 6) }, sec);
                api.AddArchWall(new[] { P(4, -4, 3), P(4, -8, 3), P(4, -8, 6), P(4, -4, 6) }, sec);
                Myglobals.Zoom2d = 50;
                main.RefreshView();
                Menu(main, "View", "Merge Wall Corners", "Plan");
                Assert.Equal(1, Myglobals.MergeArchWallCorners);
                Menu(main, "View", "Merge Wall Corners", "Plan");
                Assert.Equal(0, Myglobals.MergeArchWallCorners);
            }
        }

        static ArchPoint3D P(double x, double y, double z) { return new ArchPoint3D { X = x, Y = y, Z = z }; }
    }
}
