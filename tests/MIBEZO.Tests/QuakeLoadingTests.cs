/*
 * Tests the seismic (quake) loading dialog and the base shear it leads to. The dialog edits the
 * pattern's DraftAsce. Commit returns null when it accepts the input, a message when it refuses,
 * and only an accepted Commit changes Asce and UserCoeff. One test runs a model analysis to check
 * Vbase and the base reaction. Another drives the SP14 calculator, which the dialog opens modally,
 * from a second thread. A last test evaluates the UBC 94 long-period floor directly.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.SeismicSP14;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    public class QuakeLoadingTests
    {
        [Fact]
        public void UserCoefficientSetInTheQuakeLoadingDialogIsCommittedOnOkOnly()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                // Two stories 3 high from level 0 put the story levels at 3 and 6, where joints j1
                // and j2 stand.
                api.SetStories(0, new[] { new StoryDefinition("S1", 3), new StoryDefinition("S2", 3) });
                int eq = api.EnsureLoadPattern("EQ-Q", "Seismic");
                int dead = api.EnsureLoadPattern("DL-Q", "Dead", 1);
                // A fixed column with 10 of added mass at each story (levels 3 and 6) and no
                // other mass: the seismic weight W is 2 x 10 x 9.81.
                int mat = api.EnsureMaterial("C30-Q", 30000, 0.2, 25, 400, 500);
                int sec = api.EnsureFrameSection("R400-Q", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                int j0 = api.AddJoint(0, 0, 0, 0.01, false), j1 = api.AddJoint(0, 0, 3, 0.01, false), j2 = api.AddJoint(0, 0, 6, 0.01, false);
                api.AddFrame(j0, j1, sec);
                api.AddFrame(j1, j2, sec);
                api.SetSupport(j0, SupportType.Fixed);
                // Only added mass counts and no load pattern adds mass, so W is 2 joints × 10 ×
                // 9.81 = 196.2.
                MassSource.ElementSelfMass = 0;
                MassSource.AdditionalMass = 1;
                MassSource.IncludeLateral = 1;
                MassSource.PatternsNumber = 0;
                foreach (int j in new[] { j1, j2 })
                    for (int d = 0; d < 2; d++) StructuralModelAnalysisBridge.SetMassNode(j, d, 10);

                // Define Load Patterns offers Modify Lateral Load for a seismic pattern only.
                using (DefineListForm list = main.CreateDefineList("loadPatterns"))
                {
                    ListBox names = list.Controls.OfType<ListBox>().Single();
                    Button lateral = list.Controls.OfType<Button>().Single(b => b.Text == "Modify Lateral Load...");
                    // Pattern indices start at 1 and list rows at 0, hence the -1.
                    names.SelectedIndex = eq - 1;
                    Assert.True(lateral.Enabled);
                    names.SelectedIndex = dead - 1;
                    Assert.False(lateral.Enabled);
                }

                StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(eq);
                using (var form = new QuakeLoadingForm(eq))
                {
                    Assert.Equal(eq, Loads.Selected);
                    Assert.NotEmpty(form.Controls.Find("buttonSp14", false));
                    form.LateralBox.SelectedItem = "User Coefficient";
                    // The number is written with the current culture's decimal separator, so the
                    // dialog can parse it on any machine.
                    form.CBox.Text = 0.1.ToString(CultureInfo.CurrentCulture);
                    form.KBox.Text = "1";
                    form.DirBoxes[0].Checked = true;
                    Assert.Null(form.Commit());
                }
                Assert.Equal(3, lp.Asce.ReqCode);
                Assert.Equal(0.1, lp.UserCoeff.C);
                Assert.Equal(1.0, lp.UserCoeff.K);
                Assert.Equal(1, lp.Asce.Dir[0]);
                Assert.Equal(0, lp.Asce.Dir[3]);
                Assert.Equal(2, lp.Asce.TStory);
                Assert.Equal("User Coefficient", lp.AutoLateral);

                // A non-numeric C is refused and changes nothing; closing without OK puts the
                // draft back, though another code had written its defaults into it.
                using (var form = new QuakeLoadingForm(eq))
                {
                    form.Show();
                    form.LateralBox.SelectedItem = "NBCC 2015";
                    // Choosing another code writes into the draft at once, before any Commit.
                    Assert.Equal(SeismicAutoCatalog.Nbcc2015, lp.DraftAsce.ReqCode);
                    form.CBox.Text = "abc";
                    // A non-null result is the refusal message, so nothing is committed.
                    Assert.NotNull(form.Commit());
                    form.Close();
                }
                Assert.Equal(3, lp.Asce.ReqCode);
                // Closing without an accepted Commit returns the draft to the committed code as
                // well.
                Assert.Equal(3, lp.DraftAsce.ReqCode);
                Assert.Equal(0.1, lp.UserCoeff.C);
                Assert.Equal(1, lp.Asce.Dir[0]);
                Assert.Equal(0, lp.Asce.Dir[3]);

                // The analysis takes the committed pattern: Vbase = C x W along X.
                Assert.Equal(1, main.ApiRunAnalysis());
                // Worked: C × W = 0.1 × 196.2 = 19.62 as the base shear along index 0.
                Assert.Equal(0.1 * 20 * 9.81, lp.Vbase[0], 6);
                JointResultRange r;
                Assert.True(api.TryGetJointReaction(j0, "EQ-Q", out r), "no reaction for the seismic pattern");
                // The reaction at the fixed base carries the opposite sign, -19.62.
                Assert.Equal(-0.1 * 20 * 9.81, r.Max[0], 4);
            }
        }

        [Fact]
        public void Sp14ButtonHandsItsEquivalentCoefficientToTheUserCoefficientPattern()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                api.SetStories(0, new[] { new StoryDefinition("S1", 3), new StoryDefinition("S2", 3) });
                int eq = api.EnsureLoadPattern("EQ-S", "Seismic");
                StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(eq);
                // NaN marks that the calculator never reported a value.
                double equivalentC = double.NaN;
                // Assertions that fail on the driver thread would not fail the test, so the
                // exception is carried back here and asserted after Join.
                Exception failed = null;

                using (var form = new QuakeLoadingForm(eq))
                {
                    form.Show();
                    form.LateralBox.SelectedItem = "User Coefficient";
                    // The calculator with 10 t at each story; its Apply hands C back to the dialog.
                    var driver = new Thread(() =>
                    {
                        try
                        {
                            Sp14SeismicForm sp = WaitForForm<Sp14SeismicForm>();
                            sp.Invoke(new Action(() =>
                            {
                                DataGridView g = sp.Controls.OfType<DataGridView>().Single();
                                // Cell 2 of every row is set to 10, the per-story figure from the
                                // comment above.
                                foreach (DataGridViewRow row in g.Rows) row.Cells[2].Value = "10";
                            }));
                            Assert.NotNull(AnswerMessageBox(() =>
                                sp.BeginInvoke(new Action(sp.Controls.OfType<Button>().Single(b => b.Text == "Apply as User Coefficient").PerformClick)), true));
                            equivalentC = sp.EquivalentC;
                        }
                        catch (Exception ex) { failed = ex; }
                        // Every 100 ms, up to 50 times, the driver closes any visible modal form.
                        // This lets the blocked PerformClick return even after a failure.
                        for (int i = 0; i < 50; i++)
                        {
                            Form open = OpenFormsNow().FirstOrDefault(f => f.Modal && f.Visible);
                            if (open == null) break;
                            open.BeginInvoke(new Action(open.Close));
                            Thread.Sleep(100);
                        }
                    });
                    // A background thread does not keep the test process alive if it hangs.
                    driver.IsBackground = true;
                    driver.Start();
                    ((Button)form.Controls.Find("buttonSp14", false).Single()).PerformClick();
                    // Join waits only as long as Remaining() allows, so a hung calculator fails
                    // the test instead of blocking it.
                    Assert.True(driver.Join(Remaining()), "the calculator was not answered");
                    Assert.Null(failed);

                    Assert.True(equivalentC > 0, "no equivalent coefficient");
                    // Besides C, the dialog is left with K = 1 and only the first direction
                    // checked.
                    Assert.Equal("1", form.KBox.Text);
                    Assert.True(form.DirBoxes[0].Checked);
                    Assert.False(form.DirBoxes[3].Checked);
                    Assert.Null(form.Commit());
                    form.Close();
                }
                Assert.Equal(3, lp.Asce.ReqCode);
                Assert.Equal(equivalentC, lp.UserCoeff.C, 9);
                Assert.Equal(1.0, lp.UserCoeff.K);
                Assert.Equal(1, lp.Asce.Dir[0]);
            }
        }

        /// <summary>
        /// Evaluates the UBC 94 equivalent lateral force at a long period directly on a pattern,
        /// without any model or dialog.
        /// </summary>
        [Fact]
        public void Ubc94BaseShearIsFlooredAtZeroPoint075ZIAtLongPeriods()
        {
            var lp = new StructuralLoadPattern();
            lp.Asce.ReqCode = SeismicAutoCatalog.Ubc94;
            // The worked case in the comment below reads Ss as Z and site class S2 as S = 1.2.
            lp.Asce.Ss = 0.4; lp.Asce.Siteclass = "S2"; lp.Asce.I = 1; lp.Asce.R = 8;
            // Z 0.4, S 1.2, Rw 8 at T = 5 s: C = 1.25 x 1.2 / 5^(2/3) = 0.513 and C/Rw = 0.064 is below
            // 0.075, so V/W = 0.075 x Z x I = 0.03.
            Assert.Equal(0.03, SeismicElf.Evaluate(lp, 5.0).Cs, 9);
        }
    }
}
