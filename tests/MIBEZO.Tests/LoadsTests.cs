/*
 * Tests load, seismic and design features. Some are pure calculations: a steel tension check, SP
 * 14 equivalent static forces and spectrum file parsing. Others run menu commands end to end on a
 * new project. For those, RunMenu starts a background thread that waits for each modal dialog and
 * works its controls through Invoke or BeginInvoke. Meanwhile the test thread clicks the menu item
 * and blocks until the dialogs close. Each test then reads the result back through AMSAPI, the
 * store accessors and StructuralModelAnalysisBridge, and resets any global display or diaphragm
 * state it changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using MIBEZO.SeismicSP14;
using MIBEZO.SteelDesign;
using Xunit;
using static MIBEZO.Tests.TestEnvironment;

namespace MIBEZO.Tests
{
    public class LoadsTests
    {
        [Fact]
        public void SteelTensionMemberCheckMatchesHandValue()
        {
            // W shape, Ag = 0.01 m2, Fy = 345 MPa, no connection: D2(a) yielding governs,
            // phiPn = 0.9 * 345e6 * 0.01 = 3105 kN; a 1552.5 kN tension gives a ratio of 0.5.
            var section = new SteelSectionProfile
            {
                Kind = SteelShapeKind.WideFlange, Name = "W", Ag = 0.01,
                Fy = 345e6, Fu = 450e6, E = 200e9, G = 77e9,
                Depth = 0.30, FlangeWidth = 0.20, Tf = 0.02, Tw = 0.012, Hc = 0.26,
                I33 = 0.01 * 0.12 * 0.12, I22 = 0.01 * 0.05 * 0.05,
                S33 = 0.01 * 0.08, S22 = 0.01 * 0.03, Z33 = 0.01 * 0.09, Z22 = 0.01 * 0.035,
                R33 = 0.12, R22 = 0.05, J = 1.0, Cw = 1.0
            };
            // Unit K factors, Cb = 1 with CalculateCb off and Lb equal to the length fix the
            // remaining inputs, and the combo below gives axial force only.
            var input = new SteelDesignInput { Section = section, Length = 3.0, Lb = 3.0, K22 = 1, K33 = 1, CalculateCb = false, Cb = 1 };
            var combo = new SteelComboDemand { Name = "T" };
            // The same P at both ends gives a constant 1552.5 kN along the 3 m member, which the
            // expected result treats as tension.
            combo.Stations.Add(new SteelStationDemand { X = 0.0, P = 1552.5e3 });
            combo.Stations.Add(new SteelStationDemand { X = 3.0, P = 1552.5e3 });
            input.Combos.Add(combo);

            SteelDesignResult r = SteelMemberDesign.Evaluate(input);

            // Worked number: the ratio is demand over capacity, 1552.5e3 / 3105e3 = 0.5, which is
            // below 1, so the member passes.
            Assert.Equal(3105e3, r.PhiTension, 0);
            Assert.Equal(0.5, r.Ratio, 3);
            Assert.True(r.Passed);
        }

        [Fact]
        public void Sp14BaseShearOfTwoStoryBuilding()
        {
            // 8 points (A = 2 m/s2), soil I-II, T1 = 0.3 s -> beta = 2.5. Levels at 3 and 6 m, 100 t
            // each: eta = 0.6 and 1.2, S = 100 t * 2 * 2.5 * eta = 300 and 600 kN, V0 = 900 kN.
            var inp = new Sp14Input { Intensity = 8, Soil = Sp14Soil.CategoryI_II, T1 = 0.3, X = new[] { 3.0, 6.0 }, MassKg = new[] { 100e3, 100e3 } };

            Sp14Result r = Sp14EquivalentStatic.Compute(inp);

            Assert.Equal(300e3, r.Levels[0].S, 3);
            Assert.Equal(600e3, r.Levels[1].S, 3);
            Assert.Equal(900e3, r.BaseShear, 3);
            // The coefficient is base shear over total weight: 900e3 / (200e3 kg × 9.80665) ≈
            // 0.459.
            Assert.Equal(900e3 / (200e3 * 9.80665), Sp14EquivalentStatic.EquivalentUserCoefficient(r, 0.0), 9);
            // Soil III-IV moves the plateau end to 0.8 s; 7 points halves A; a zero period is refused.
            inp.Soil = Sp14Soil.CategoryIII_IV; inp.T1 = 0.6; inp.Intensity = 7;
            // Worked number: A is halved and T1 = 0.6 s still lies on the plateau, so beta stays
            // 2.5. Each level force halves and V0 falls from 900 to 450 kN.
            Assert.Equal(450e3, Sp14EquivalentStatic.Compute(inp).BaseShear, 3);
            inp.T1 = 0;
            // A period of zero is rejected with ArgumentException instead of producing forces.
            Assert.Throws<ArgumentException>(() => Sp14EquivalentStatic.Compute(inp));
        }

        [Fact]
        public void SpectrumIsReadFromATextFile()
        {
            // The file mixes a comment line, a text header, tab, semicolon, comma and space
            // separators, a third column and a blank line. Only the four numeric pairs must come
            // through, in file order.
            string path = WriteTemp("# site spectrum\r\nPeriod (s)\tSa (g)\r\n0\t0.4\r\n0.5;1.0\r\n1.0, 0.5, 5%\r\n\r\n2.0 0.25\r\n");
            List<double> t, sa;
            string error;

            // The parser's error text is the assert message, so a failure shows why parsing
            // stopped.
            Assert.True(SpectrumImportParser.TryParseFile(path, out t, out sa, out error), error);

            Assert.Equal(new[] { 0.0, 0.5, 1.0, 2.0 }, t);
            Assert.Equal(new[] { 0.4, 1.0, 0.5, 0.25 }, sa);
        }

        [Fact]
        public void MalformedSpectrumFileIsReportedNotImported()
        {
            List<double> t, sa;
            string error;

            // The rows "abc def" and "0.5 x" are not numbers, so the whole file is refused with a
            // message rather than importing just the valid 1.0 0.3 row.
            Assert.False(SpectrumImportParser.TryParseFile(WriteTemp("Period Sa\r\nabc def\r\n0.5 x\r\n1.0 0.3\r\n"), out t, out sa, out error));
            Assert.False(string.IsNullOrEmpty(error));
            // Non-numbers that parse as doubles are no spectrum values.
            Assert.False(SpectrumImportParser.TryParseFile(WriteTemp("0 NaN\r\nInfinity 0.5\r\n1.0 0.3\r\n"), out t, out sa, out error));
            // A fresh random name under the temp folder gives a path that does not exist.
            Assert.False(SpectrumImportParser.TryParseFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt"), out t, out sa, out error));
            Assert.Equal("File not found.", error);
        }

        [Fact]
        public void TimeHistoryFunctionsAreKeptOnlyByOk()
        {
            // TimeHistory is global, so it is emptied at the start and the end to keep its count
            // independent of other tests.
            TimeHistory.Clear();
            using (var form = new TimeHistoryFunctionsForm())
            {
                form.Show();
                // A draft added while the form is open is dropped by Cancel, leaving the count at
                // 0, and kept by OK, giving 1.
                TimeHistory.AddDraft(TimeHistory.CreateDefault(TimeHistory.Sine));
                ((Button)form.CancelButton).PerformClick();
            }
            Assert.Equal(0, TimeHistory.Count);
            using (var form = new TimeHistoryFunctionsForm())
            {
                form.Show();
                TimeHistory.AddDraft(TimeHistory.CreateDefault(TimeHistory.Sine));
                ((Button)form.AcceptButton).PerformClick();
            }
            Assert.Equal(1, TimeHistory.Count);
            // The spectra dialog lists the committed functions again.
            TimeHistory.BeginEdit();
            Assert.Equal("Func1", TimeHistory.DraftName(0));
            TimeHistory.Clear();
        }

        /// <summary>The button with the caption anywhere on the form (null: none).</summary>
        static Button ButtonOf(Control parent, string text)
        {
            // Depth-first search through nested containers. The first match in control order wins,
            // and the caption must match exactly, including case.
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Text == text) return (Button)c;
                Button inner = ButtonOf(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// Runs a menu command that opens modal dialogs while <paramref name="answer"/> works them
        /// from another thread; any dialog still open afterwards is closed so the test never hangs.
        /// </summary>
        static void RunMenu(MainForm main, Action answer, params string[] path)
        {
            // failed carries an exception from the driver thread back to this thread, where it is
            // rethrown wrapped.
            Exception failed = null;
            var driver = new Thread(() =>
            {
                try { answer(); }
                catch (Exception ex) { failed = ex; }
                // Afterwards up to 50 passes, 100 ms apart, close any visible modal dialog other
                // than the main window. Close is posted with BeginInvoke because each form belongs
                // to the UI thread, which is still blocked in the menu click below.
                for (int i = 0; i < 50; i++)
                {
                    Form open = OpenFormsNow().FirstOrDefault(f => !(f is MainForm) && f.Visible && f.Modal);
                    if (open == null) break;
                    open.BeginInvoke(new Action(open.Close));
                    Thread.Sleep(100);
                }
            });
            // As a background thread, the driver cannot keep the test process alive if it never
            // ends.
            driver.IsBackground = true;
            driver.Start();
            // The click returns only once the command's modal dialogs have closed, so the driver
            // has to be running before it.
            MenuItem(main, path).PerformClick();
            // The join waits only as long as Remaining() allows, so a dialog that never closes
            // fails the test instead of hanging it.
            Assert.True(driver.Join(Remaining()), "the dialog step did not end");
            if (failed != null) throw new Exception("dialog step failed", failed);
        }

        [Fact]
        public void Sp14LoadsAppliedThroughUserSeismicLoadsSumToTheBaseShear()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                // Two 3 m stories. eq is the seismic pattern index, read back after the menu run.
                api.SetStories(0, new[] { new StoryDefinition("S1", 3), new StoryDefinition("S2", 3) });
                int eq = api.EnsureLoadPattern("EQX-T", "Seismic");
                // One rigid diaphragm whose mass the last analysis left at 100 t.
                Diaphragms.Number = 1;
                Diaphragms.Name[1] = "D1";
                Diaphragms.Rigid[1] = 1;
                Diaphragms.MassX[1] = 100e3;
                double baseShear = double.NaN;

                RunMenu(main, () =>
                {
                    UserSeismicLoadForm user = WaitForForm<UserSeismicLoadForm>();
                    // The rows are filled inside Invoke on the dialog's thread. The SP 14 button
                    // is posted with BeginInvoke because it opens another modal dialog, and a
                    // direct click would hold this Invoke until that dialog closed.
                    user.Invoke(new Action(() =>
                    {
                        DataGridView rows = user.Controls.OfType<GroupBox>().Single().Controls.OfType<DataGridView>().Single();
                        // Every row's second cell gets D1, so the SP 14 forces go on the one
                        // diaphragm set up above.
                        foreach (DataGridViewRow r in rows.Rows) r.Cells[1].Value = "D1";
                        user.BeginInvoke(new Action(ButtonOf(user, "SP 14.13330...").PerformClick));
                    }));
                    Sp14SeismicForm sp = WaitForForm<Sp14SeismicForm>();
                    sp.Invoke(new Action(() =>
                    {
                        ButtonOf(sp, "Calculate").PerformClick();
                        // The last grid row is the lowest story, and cell 6 holds its shear as
                        // text, parsed with the invariant culture.
                        DataGridView g = sp.Controls.OfType<DataGridView>().Single();
                        // The shear of the lowest story is the base shear.
                        baseShear = double.Parse((string)g.Rows[g.Rows.Count - 1].Cells[6].Value, CultureInfo.InvariantCulture);
                    }));
                    // Apply is also posted, because it shows a message box that AnswerMessageBox
                    // answers, and the box's text must confirm the copy.
                    Assert.Contains("SP 14 loads copied", AnswerMessageBox(() =>
                        sp.BeginInvoke(new Action(ButtonOf(sp, "Apply to User Loads").PerformClick)), true));
                    // Ok closes the user loads dialog and keeps the edited rows in the pattern the
                    // asserts read.
                    user.Invoke(new Action(ButtonOf(user, "Ok").PerformClick));
                }, "Define", "User Seismic Loads...");
                // The global diaphragm count is reset so later tests start with none.
                Diaphragms.Number = 0;

                StructuralLoadPattern lp = LoadsStoreAccess.EnsureLoadPattern(eq);
                Assert.Equal(2, StructuralModelAnalysisBridge.GetStoryNumbers());
                Assert.True(baseShear > 0);
                // The dialog shows the shear to 0.01 kN.
                Assert.InRange(lp.UserLoads.FSX[1] + lp.UserLoads.FSX[2], baseShear - 0.006, baseShear + 0.006);
                // Twice as high, twice the force (equal masses, simplified mode shape).
                Assert.Equal(2 * lp.UserLoads.FSX[1], lp.UserLoads.FSX[2], 6);
                // FSX and FSDiaph are indexed by story from 1, and both stories must point at
                // diaphragm 1.
                Assert.Equal(1, lp.UserLoads.FSDiaph[1]);
                Assert.Equal(1, lp.UserLoads.FSDiaph[2]);
                // The analysis applies user loads only to a User Loads pattern.
                Assert.Equal(4, lp.Asce.ReqCode);
            }
        }

        /// <summary>The control of the designer name anywhere on the form.</summary>
        static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ALoadCaseAddedOnANewModelIsStoredWithItsPattern()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                api.EnsureLoadPattern("SNOW-T", "Live");
                // The count is taken after the pattern exists, so the assert sees only the case
                // added through the dialogs.
                int before = LoadsCase.Number;

                RunMenu(main, () =>
                {
                    DefineLoadCasesPropertiesForm cases = WaitForForm<DefineLoadCasesPropertiesForm>();
                    // The inner BeginInvoke lets Invoke return at once. Add New Load Case opens a
                    // modal data dialog that this thread must then find and fill.
                    cases.Invoke(new Action(() => cases.BeginInvoke(new Action(ButtonOf(cases, "Add New Load Case").PerformClick))));
                    LoadCaseDataForm data = WaitForForm<LoadCaseDataForm>();
                    data.Invoke(new Action(() =>
                    {
                        data.Controls.OfType<TextBox>().First().Text = "LC-T";
                        // The pattern combo is found by its contents, the panel combo that lists
                        // SNOW-T, not by its name.
                        ComboBox pattern = data.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<ComboBox>()).First(c => c.Items.Contains("SNOW-T"));
                        pattern.SelectedItem = "SNOW-T";
                        ButtonOf(data, "OK").PerformClick();
                    }));
                    cases.Invoke(new Action(() =>
                    {
                        // LC-T must already appear in the case list before Ok commits the dialog.
                        Assert.Contains("LC-T", cases.listBox6.Items.Cast<object>().Select(o => o.ToString()));
                        ButtonOf(cases, "Ok").PerformClick();
                    }));
                }, "Define", "Load Cases...");

                Assert.Equal(before + 1, LoadsCase.Number);
                // The new case takes the last index. The asserts pin its name and pattern and the
                // defaults type 0 and Linear.
                StructuralLoadCase added = LoadsStoreAccess.EnsureLoadCase(LoadsCase.Number);
                Assert.Equal("LC-T", added.Name);
                Assert.Equal("SNOW-T", added.AnyLoadPattern);
                Assert.Equal(0, added.Type);
                Assert.Equal("Linear", added.CaseAType);
            }
        }

        [Fact]
        public void DeletingAModalCaseKeepsTheSpectrumCaseOnItsModalCase()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                // Two modal cases and a spectrum case on the second one, after the default cases.
                int n = LoadsCase.Number;
                // Type 1 marks a modal case and 2 a spectrum case, as the types array below uses
                // them. The number of modal cases already present fixes the modal index MOD-B
                // gets.
                int modalsBefore = Enumerable.Range(1, n).Count(i => LoadsStoreAccess.EnsureLoadCase(i).Type == 1);
                string[] names = { "MOD-A", "MOD-B", "RS-T" };
                int[] types = { 1, 1, 2 };
                for (int k = 0; k < 3; k++)
                {
                    // Cases are numbered from 1, so the new ones occupy n+1 to n+3, and Number is
                    // raised afterwards to include them.
                    StructuralLoadCase c = LoadsStoreAccess.EnsureLoadCase(n + 1 + k);
                    c.Name = names[k]; c.Type = types[k]; c.CaseAType = "Linear";
                }
                LoadsCase.Number = n + 3;
                // ModalCase counts modal cases from 0, so MOD-B is modalsBefore + 1.
                LoadsStoreAccess.EnsureLoadCase(n + 3).ModalCase = modalsBefore + 1;

                RunMenu(main, () =>
                {
                    DefineLoadCasesPropertiesForm cases = WaitForForm<DefineLoadCasesPropertiesForm>();
                    cases.Invoke(new Action(() =>
                    {
                        // listBox6 counts from 0, so index n is case n+1, MOD-A. Example: with n =
                        // 4 and one default modal case, MOD-B is modal 2 and RS-T is case 7. After
                        // the delete, RS-T becomes case 6 and its ModalCase must drop from 2 to 1.
                        cases.listBox6.SelectedIndex = n;
                        ButtonOf(cases, "Delete Load Case").PerformClick();
                        ButtonOf(cases, "Ok").PerformClick();
                    }));
                }, "Define", "Load Cases...");

                Assert.Equal(n + 2, LoadsCase.Number);
                Assert.Equal("RS-T", LoadsStoreAccess.EnsureLoadCase(n + 2).Name);
                Assert.Equal(modalsBefore, LoadsStoreAccess.EnsureLoadCase(n + 2).ModalCase);
            }
        }

        [Fact]
        public void ANonUniformShellLoadIsStoredOnTheSelectedShellAndTheLoadsAreShown()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                // Slab property 1 is filled in and Slab.Number is raised to at least 1 so the
                // shell added below can use it.
                StructuralSlab slab = SlabStoreAccess.EnsureSlab(1);
                slab.Name = "S20-T"; slab.Thickness = 0.2; slab.SlabThickness = 0.2; slab.MaterialIndex = 1;
                Slab.Number = Math.Max(Slab.Number, 1);
                int pat = api.EnsureLoadPattern("WATER-T", "Live");
                // A 4 m square slab at z = 3, built from four new joints.
                int shell = api.AddShell(new[] { api.AddJoint(0, 0, 3), api.AddJoint(4, 0, 3), api.AddJoint(4, 4, 3), api.AddJoint(0, 4, 3) }, ShellKind.Slab, 1);
                // Select All gives the assignment command its selection, so the load lands on this
                // only shell.
                MenuItem(main, "Select", "Select All").PerformClick();

                RunMenu(main, () =>
                {
                    var form = WaitForForm<ShellLoadAssignmentNonUniformForm>();
                    form.Invoke(new Action(() =>
                    {
                        Find<ComboBox>(form, "comboBox1").SelectedItem = "WATER-T";
                        // Water pressure: 10 per metre of depth below z = 3, i.e. -10 z + 30.
                        Find<TextBox>(form, "textC").Text = "-10";
                        Find<TextBox>(form, "textD").Text = "30";
                        ButtonOf(form, "Ok").PerformClick();
                    }));
                }, "Assign", "Shell", "Non-uniform Shell Load...");

                Assert.Equal(1, StructuralModelAnalysisBridge.GetShellLoadNumber(shell));
                Assert.Equal(1, StructuralModelAnalysisBridge.GetShellLoadType(shell, 1));
                // The bridge reports the pattern counting from 0, one less than the index
                // EnsureLoadPattern returned.
                Assert.Equal(pat - 1, StructuralModelAnalysisBridge.GetShellLoadPattern(shell, 1));
                // Load 1 on the shell keeps the typed coefficients, C = -10 and D = 30.
                Assert.Equal(-10, StructuralModelAnalysisBridge.GetShellLoadC(shell, 1));
                Assert.Equal(30, StructuralModelAnalysisBridge.GetShellLoadD(shell, 1));

                // canShow records whether OK was enabled, which the assert message ties to the
                // dialog finding a load in the pattern.
                bool canShow = false;
                RunMenu(main, () =>
                {
                    var form = WaitForForm<ShowShellLoadsForm>();
                    form.Invoke(new Action(() =>
                    {
                        Find<ComboBox>(form, "comboBox1").SelectedItem = "WATER-T";
                        Find<RadioButton>(form, "radioNonUniform").Checked = true;
                        Button ok = ButtonOf(form, "OK");
                        canShow = ok.Enabled;
                        ok.PerformClick();
                    }));
                }, "Analyze", "Show Shell Loads...");

                // The display mode and power are read, then set back to 0 before asserting, so a
                // failure cannot leave the views drawing loads for later tests.
                int mode = Shell.LoadDisplayMode, power = StructuralModelAnalysisBridge.GetShellShowPower();
                Shell.LoadDisplayMode = 0;
                StructuralModelAnalysisBridge.SetShellShowPower(0);
                Assert.True(canShow, "the shell loads dialog found no load in the pattern");
                Assert.Equal(1, mode);
                Assert.Equal(1, power);

                // A beam under 10 per length in the pattern: Show Frame Loads shows it.
                int sec = api.EnsureFrameSection("R300-T", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, api.EnsureMaterial("C30-T", 30000, 0.2, 25, 400, 500));
                // A 4 m beam at y = 6 carries 10 per length under gravity in the same pattern, for
                // the frame loads dialog to find.
                api.AddFrameUniformLoad(api.AddFrame(api.AddJoint(0, 6, 3), api.AddJoint(4, 6, 3), sec), pat, 10, ShellLoadDirectionKind.Gravity);
                canShow = false;
                RunMenu(main, () =>
                {
                    var form = WaitForForm<ShowFrameLoadsFrm>();
                    form.Invoke(new Action(() =>
                    {
                        Find<ComboBox>(form, "comboBox1").SelectedItem = "WATER-T";
                        Find<RadioButton>(form, "radioSpanForces").Checked = true;
                        Button ok = ButtonOf(form, "OK");
                        canShow = ok.Enabled;
                        ok.PerformClick();
                    }));
                }, "Analyze", "Show Frame Loads...");
                // Read and reset before the asserts for the same reason as the shell display
                // above.
                power = Frame.ShowPower;
                Frame.ShowPower = 0;
                Assert.True(canShow, "the frame loads dialog found no load in the pattern");
                Assert.Equal(1, power);
            }
        }

        [Fact]
        public void ACableIsDefinedAssignedCheckedAndItsResultsShownFromTheMenus()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                int mat = api.EnsureMaterial("C30-T", 30000, 0.2, 25, 400, 500);
                int sec = api.EnsureFrameSection("C400-T", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                api.EnsureCableSection("CS-T", 1e-3, 1.6e11, 100, 0.04);
                // A cable between the tops of two fixed 5 m columns 10 m apart.
                int b1 = api.AddJoint(0, 0, 0), t1 = api.AddJoint(0, 0, 5), b2 = api.AddJoint(10, 0, 0), t2 = api.AddJoint(10, 0, 5);
                api.AddFrame(b1, t1, sec);
                api.AddFrame(b2, t2, sec);
                api.SetSupport(b1, SupportType.Fixed);
                api.SetSupport(b2, SupportType.Fixed);
                int cable = api.AddCable(t1, t2, "CS-T");
                int pat = api.EnsureLoadPattern("CBLOAD-T", "Dead", 1);

                // Define > Cable Definitions: a definition pretensioned to 20 kN, B = 200 kN, SF 2.
                RunMenu(main, () =>
                {
                    var defs = WaitForForm<CableDefinitionsForm>();
                    defs.Invoke(new Action(() => defs.BeginInvoke(new Action(ButtonOf(defs, CableUi.TxtAddDef).PerformClick))));
                    var data = WaitForForm<CableDefinitionDataForm>();
                    data.Invoke(new Action(() =>
                    {
                        // Text boxes are taken in control order: the first gets the name and the
                        // second the pretension, which is typed in kN.
                        TextBox[] boxes = data.Controls.OfType<TextBox>().ToArray();
                        boxes[0].Text = "CBL-T";
                        data.Controls.OfType<ComboBox>().First(c => c.Items.Contains("CS-T")).SelectedItem = "CS-T";
                        data.Controls.OfType<RadioButton>().Single(r => r.Text == CableUi.TxtModeT).Checked = true;
                        boxes[1].Text = "20";
                        data.BreakingBox.Text = "200";
                        data.SafetyFactorBox.Text = "2";
                        ButtonOf(data, UiLang.Ok).PerformClick();
                    }));
                    // OK once the new definition is listed.
                    ListBox list = defs.Controls.OfType<ListBox>().Single();
                    // The list updates after the data dialog closes, so it is polled on the UI
                    // thread for up to 100 × 50 ms = 5 s before OK is clicked.
                    for (int i = 0; i < 100 && !(bool)defs.Invoke(new Func<bool>(() => list.Items.Contains("CBL-T"))); i++) Thread.Sleep(50);
                    defs.Invoke(new Action(ButtonOf(defs, UiLang.Ok).PerformClick));
                }, "Define", CableUi.TxtCableDefs);
                int def = api.FindCableDefinition("CBL-T");
                Assert.True(def > 0, "the definition was not stored");

                // Assign > Cable: the selected cable takes the definition.
                CableUi.SetSelected(cable, true);
                // The cable was marked selected just before this command and is cleared right
                // after it, so the selection does not carry into later steps.
                RunMenu(main, () =>
                {
                    var assign = WaitForForm<CableAssignForm>();
                    assign.Invoke(new Action(() =>
                    {
                        assign.Controls.OfType<ListBox>().Single().SelectedItem = "CBL-T";
                        ButtonOf(assign, UiLang.Ok).PerformClick();
                    }));
                }, "Assign", "Cable", CableUi.TxtCableAssign);
                CableUi.ClearSelection();
                Assert.Equal(def, api.GetCableDefinitionIndex(cable));
                // The 20 typed in the dialog is stored as 20e3, the pretension in N.
                Assert.Equal(20e3, api.GetCablePretensionInput(cable), 6);

                // ApiRunAnalysis returning 1 means the analysis ran, which the cable check below
                // depends on.
                Assert.Equal(1, main.ApiRunAnalysis());

                // Design > Cable Check and Analyze > Cable Results, run as their menu commands do
                // but without showing the windows (showing them redraws the views, which is slow
                // here).
                Assert.NotNull(MenuItem(main, "Design", "Cable Check..."));
                CableCheckReport report;
                // The form is built and RunCheck is called without Show. The menu item above is
                // only checked to exist.
                using (var check = new CableCheckForm(api))
                {
                    check.IncludePatternsBox.Checked = true;
                    Assert.True(check.RunCheck(), check.LastError);
                    report = check.LastReport;
                    Assert.Equal(1, check.Grid.Rows.Count);
                }
                CableCheckRow row = report.Rows.Single();
                Assert.Equal(cable, row.Cable);
                Assert.True(row.Tmax > 0, "no cable tension");
                // Worked number: the ratio is Tmax times the safety factor over the breaking
                // force, so a Tmax of 25 kN gives 25e3 × 2 / 200e3 = 0.25.
                Assert.Equal(row.Tmax * 2 / 200e3, row.Ratio, 9);
                Assert.Equal(CableCheckStatus.Ok, row.Status);
                Assert.NotNull(MenuItem(main, "Analyze", CableUi.TxtCableResults));
                using (var results = new CableResultsForm())
                    Assert.Equal(1, results.RowCount);
            }
        }

        [Fact]
        public void DeletingACableDefinitionKeepsLaterCablesOnTheirOwnDefinition()
        {
            using (MainForm main = TestEnvironment.NewProject())
            {
                var api = new AMSAPI(main);
                api.EnsureCableSection("CS-T", 1e-3, 1.6e11, 100, 0.04);
                int cable = api.AddCable(api.AddJoint(0, 0, 5), api.AddJoint(10, 0, 5), "CS-T");
                // DEF-A is added first and left unused, and DEF-B comes after it on the cable, so
                // deleting DEF-A moves DEF-B to another index.
                api.AddCableDefinition("DEF-A", "CS-T", 100e3, 2);
                api.SetCableDefinition(cable, api.AddCableDefinition("DEF-B", "CS-T", 300e3, 2));

                // Define > Cable Definitions: the unused DEF-A deleted, then OK.
                RunMenu(main, () =>
                {
                    var defs = WaitForForm<CableDefinitionsForm>();
                    defs.Invoke(new Action(() =>
                    {
                        ListBox list = defs.Controls.OfType<ListBox>().Single();
                        list.SelectedIndex = list.Items.IndexOf("DEF-A");
                        ButtonOf(defs, CableUi.TxtDeleteDef).PerformClick();
                        ButtonOf(defs, UiLang.Ok).PerformClick();
                    }));
                }, "Define", CableUi.TxtCableDefs);
                // A result of 0 means no definition has that name. The cable's index must follow
                // DEF-B to wherever it now sits.
                Assert.Equal(0, api.FindCableDefinition("DEF-A"));
                Assert.Equal(api.FindCableDefinition("DEF-B"), api.GetCableDefinitionIndex(cable));
            }
        }

        static string WriteTemp(string text)
        {
            // Each file gets a unique name in a mibezo-tests folder under the temp path, and the
            // folder is created if it does not exist yet.
            string path = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
