using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    public class DesignerToolsTests
    {
        /// <summary>
        /// The analysed portal of BeamColumnDesignerTests with a second storey on it: 4 m columns
        /// 400 x 400 up to 8 m and a second 6 m beam 300 x 500; beam and column groups assigned.
        /// </summary>
        static MainWindowFixture TwoStoreyPortal()
        {
            var window = new MainWindowFixture();
            try
            {
                Assert.Equal(1, window.Do(() =>
                {
                    Myglobals.TheFileIsChanged = 0;
                    window.Main.MakeNewFile(0);
                    var api = new AMSAPI(window.Main);
                    TestEnvironment.ConcretePortal(api, 2.5, SupportType.Pinned, "DEAD-B", "Dead", 20000);
                    int beamSec = StructuralModelAnalysisBridge.GetFrameSection(2), colSec = StructuralModelAnalysisBridge.GetFrameSection(1);
                    int j5 = api.AddJoint(0, 0, 8, 0.01, false), j6 = api.AddJoint(6, 0, 8, 0.01, false);
                    api.AddFrame(2, j5, colSec); api.AddFrame(3, j6, colSec); api.AddFrame(j5, j6, beamSec);
                    for (int f = 4; f <= api.FrameCount; f++)
                    {
                        StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                        StructuralModelMutationService.CommitFrame(f);
                    }
                    window.Main.RunExplorerAction("action:beamGroups");
                    window.Main.RunExplorerAction("action:columnGroups");
                    return window.Main.ApiRunAnalysis();
                }));
            }
            catch
            {
                window.Dispose();
                throw;
            }
            return window;
        }

        static BeamDesignerForm DesignBeam(MainWindowFixture window)
        {
            TestEnvironment.Menu(window.Main, "Design", "Beam Designer");
            BeamDesignerForm designer = BeamColumnDesignerTests.Find<BeamDesignerForm>(window.Main);
            Tool(designer, "Design").PerformClick();
            return designer;
        }

        static ToolStripItem Tool(BeamDesignerForm designer, string text)
        {
            var items = designer.Controls.OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().ToList();
            for (int i = 0; i < items.Count; i++)
                if (items[i] is ToolStripDropDownItem) items.AddRange(((ToolStripDropDownItem)items[i]).DropDownItems.Cast<ToolStripItem>());
            return items.Single(b => b.Text == text);
        }


        /// <summary>The points (x, z) of a bar group, rounded to the millimetre.</summary>
        static string Points(ReinforcementBars b)
        {
            return string.Join(" ", Enumerable.Range(1, b.PointNumbers).Select(p => "(" + b.PointXR[p].ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)
                + "," + b.PointZR[p].ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + ")"));
        }

        static string[] AllPoints(BeamDesignerForm designer)
        {
            return Enumerable.Range(1, designer.ReinforcementBarNumber).Select(i => Points(designer.ReinforcementBar[i])).ToArray();
        }

        static string LastLine(string box)
        {
            return box.Split('\n').Last(l => l.Length > 0);
        }

        static ComboBox BeamBox(BeamDesignerForm designer)
        {
            return (ComboBox)designer.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripControlHost>().First().Control;
        }

        [Fact]
        public void AddBarPutsACrankedBarInTheSpan()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    // Bars > Add bar > Crank from left: 2 Ø16 bottom bars from x = 1 to 5 m.
                    TestEnvironment.AnswerDialog<BeamAddBentBarForm>(() => Tool(designer, "Crank from left").PerformClick(), f =>
                    {
                        ((NumericUpDown)f.Controls["numBars"]).Value = 2;
                        ((ComboBox)f.Controls["comboD"]).SelectedItem = "16";
                        ((ComboBox)f.Controls["comboKind"]).SelectedIndex = 1;
                        f.Controls["textX1"].Text = "1";
                        f.Controls["textX2"].Text = "5";
                        ((Button)f.Controls["buttonOk"]).PerformClick();
                    }, true);
                    // Bottom layer 1 of the 500 deep beam lies 0.5 - 0.05 = 0.45 m below the top;
                    // after a lead-in of 0.15·4 = 0.6 m the bar rises at 45° by 0.45 - 0.05 =
                    // 0.40 m to the top layer: (1, 0.05) (1.6, 0.05) (2.0, 0.45) (5, 0.45).
                    Assert.Equal(5, designer.ReinforcementBarNumber);
                    ReinforcementBars bar = designer.ReinforcementBar[5];
                    Assert.Equal("(1,0.05) (1.6,0.05) (2,0.45) (5,0.45)", Points(bar));
                    Assert.Equal(new[] { 2, 16, 2 }, new[] { bar.Kind, bar.Diameter, bar.Number });
                    Assert.Equal(BeamBarShapeId.CrankUp, BeamBarShapeTemplates.Detect(bar.PointXR, bar.PointZR, bar.PointNumbers, bar.Kind));
                    // Its two drawn bars sit 0.15 - 0.05 = 0.1 m either side of the axis.
                    var drawn = Enumerable.Range(1, designer.ReinforcementBarNumberD).Select(i => designer.ReinforcementBarD[i]).Where(d => d.InGroup == 5).ToArray();
                    Assert.Equal(new[] { -0.1, 0.1 }, drawn.Select(d => Math.Round(d.PointYR[2], 3)).ToArray());
                    // Saved, the beam's detailing holds it.
                    Tool(designer, "Save").PerformClick();
                    Assert.Equal(5, window.Main.JaezElement[1].ReinforcementBarNumber);
                    Assert.Equal(0.45, window.Main.JaezElement[1].ReinforcementPointZR[5, 4], 6);
                    return 0;
                });
            }
        }

        [Fact]
        public void QuantitiesWeighTheBarsAndTheCsvIsRefusedUnlicensed()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    Tool(designer, "Quantities").PerformClick();
                    Application.DoEvents();
                    BeamDesignerQuantitiesForm quantities = TestEnvironment.OpenFormsNow().OfType<BeamDesignerQuantitiesForm>().Single();
                    // Shown as the program's other tool windows, owned by the main window.
                    Assert.True(quantities.Visible);
                    Assert.Same(window.Main, quantities.Owner);
                    DataGridView grid = BeamColumnDesignerTests.Find<DataGridView>(quantities);
                    // The designed Ø14 bars: 4 at each support (1.75 m), 4 over the middle (4.2 m)
                    // and 4 at the bottom with 0.21 m legs (6.3 + 2·0.21 = 6.72 m): 57.68 m at
                    // 14²/162 = 1.2099 kg/m = 69.79 kg.
                    DataGridViewRow total = grid.Rows.Cast<DataGridViewRow>().Last();
                    Assert.Equal("Total", total.Cells[0].Value);
                    Assert.Equal((57.68 * 14 * 14 / 162 / 1000).ToString("0.####"), total.Cells["d14"].Value);
                    // CSV writes a file only in the licensed state; unlicensed it says so. Behind
                    // that check the file takes the schedule's text, one line a bar.
                    string box = TestEnvironment.AnswerMessageBox(() => BeamColumnDesignerTests.FindAll<Button>(quantities).Single(b => b.Text == "CSV").PerformClick());
                    Assert.Equal(MIBEZO.Licensing.LicenseMessages.ExportBlocked(), LastLine(box));
                    string csv = (string)typeof(BeamDesignerQuantitiesForm).GetMethod("ToClipboardText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(quantities, null);
                    Assert.Contains("(4) 4T14\t4\t", csv);
                    Assert.Contains("\t6.72\t0.00121\t", csv);
                    quantities.Close();
                    return 0;
                });
            }
        }

        [Fact]
        public void LocationShowsTheBeamInTheBuildingAndTheTabsCloseTakesItsWindows()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    Tool(designer, "Location").PerformClick();
                    Application.DoEvents();
                    Form location = TestEnvironment.OpenFormsNow().Single(f => f.GetType().Name == "BeamLocationGlForm");
                    Assert.True(location.Visible);
                    Assert.Same(window.Main, location.Owner);
                    // Of the six frames only frame 2, the first storey's beam, is marked.
                    bool[] marked = (bool[])location.GetType().GetField("_highlight", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(location);
                    Assert.Equal(new[] { false, true, false, false, false, false }, marked.Skip(1).ToArray());
                    // Saved, the tab's close box takes the designer's Location and Quantities windows.
                    Tool(designer, "Quantities").PerformClick();
                    Form quantities = TestEnvironment.OpenFormsNow().OfType<BeamDesignerQuantitiesForm>().Single();
                    Tool(designer, "Save").PerformClick();
                    Control tab = designer.Parent;
                    while (!(tab is MIBEZO.Classes.ViewHosting.ViewportControl)) tab = tab.Parent;
                    var viewport = (MIBEZO.Classes.ViewHosting.ViewportControl)tab;
                    Assert.True(window.Main.DocumentSplitHost.HostContaining(viewport).CloseViewport(viewport));
                    Assert.True(location.IsDisposed && quantities.IsDisposed);
                    return 0;
                });
            }
        }

        [Fact]
        public void BarsSplitMergeLengthenAndTakeHooks()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    // Group 3: the 4 Ø14 top bars over the middle, 0.9 to 5.1 m, split at 3 m.
                    designer.ApplyGlBarSelection(3, false);
                    TestEnvironment.AnswerDialog<SectionPropertyGridForm>(() => Tool(designer, "Split bar...").PerformClick(),
                        f => ((BeamDesignerForm.BarSplitPoint)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).X = 3, true);
                    Assert.Equal(5, designer.ReinforcementBarNumber);
                    Assert.Equal("(0.9,0.05) (3,0.05)", Points(designer.ReinforcementBar[3]));
                    Assert.Equal("(3,0.05) (5.1,0.05)", Points(designer.ReinforcementBar[5]));
                    Assert.Equal(20, designer.ReinforcementBarNumberD);
                    Assert.All(Enumerable.Range(17, 4), i => Assert.Equal(new[] { 5.0, 3, 5.1 }, new[] { designer.ReinforcementBarD[i].InGroup, designer.ReinforcementBarD[i].PointXR[1], designer.ReinforcementBarD[i].PointXR[2] }));
                    // The two pieces merge back into one bar.
                    designer.ApplyGlBarSelection(3, false);
                    designer.ApplyGlBarSelection(5, true);
                    Tool(designer, "Merge bars").PerformClick();
                    Assert.Equal(4, designer.ReinforcementBarNumber);
                    Assert.Equal(16, designer.ReinforcementBarNumberD);
                    // The merged bar keeps the join at 3 m as a point of its straight run.
                    Assert.Equal("(0.9,0.05) (3,0.05) (5.1,0.05)", Points(designer.ReinforcementBar[3]));
                    // Lengthened by 0.1 m at each end, then hooked with 12·14 = 168 mm legs down
                    // from the top bar.
                    designer.ApplyGlBarSelection(3, false);
                    TestEnvironment.AnswerDialog<SectionPropertyGridForm>(() => Tool(designer, "Lengthen ends...").PerformClick(),
                        f => ((BeamDesignerForm.BarEndsChange)f.Controls.OfType<PropertyGrid>().Single().SelectedObject).Change = 0.1, true);
                    Assert.Equal("(0.8,0.05) (5.2,0.05)", Points(designer.ReinforcementBar[3]));
                    Tool(designer, "Hooks at both ends").PerformClick();
                    Assert.Equal("(0.8,0.218) (0.8,0.05) (5.2,0.05) (5.2,0.218)", Points(designer.ReinforcementBar[3]));
                    ReinforcementBarsD drawn = designer.ReinforcementBarD[Enumerable.Range(1, 16).First(i => designer.ReinforcementBarD[i].InGroup == 3)];
                    Assert.Equal(new[] { 0.218, 0.05, 0.05, 0.218 }, Enumerable.Range(1, drawn.PointNumbers).Select(p => Math.Round(drawn.PointZR[p], 3)).ToArray());
                    return 0;
                });
            }
        }

        [Fact]
        public void ReinforcementIsCopiedToTheOtherBeamAndLoadedFromAFile()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    Tool(designer, "Save").PerformClick();
                    string[] first = AllPoints(designer);
                    Tool(designer, "Copy reinforcement").PerformClick();
                    // The second storey's beam has no bars yet; pasted, it has the first one's.
                    BeamBox(designer).SelectedIndex = 1;
                    Assert.Equal(2, designer.SelectedJaezForDesign);
                    Assert.Equal(0, designer.ReinforcementBarNumber);
                    Tool(designer, "Paste reinforcement").PerformClick();
                    Assert.Equal(2, designer.SelectedJaezForDesign);
                    Assert.Equal(first, AllPoints(designer));
                    Assert.Equal(16, designer.ReinforcementBarNumberD);
                    Tool(designer, "Save").PerformClick();
                    Assert.Equal(4, window.Main.JaezElement[2].ReinforcementBarNumber);

                    // Saving to a file is refused unlicensed; behind that check the clipboard's
                    // file, written here, is loaded back onto the first beam after its bars changed.
                    string box = TestEnvironment.AnswerMessageBox(() => Tool(designer, "Save reinforcement to file...").PerformClick());
                    Assert.Equal(MIBEZO.Licensing.LicenseMessages.SaveBlocked(), LastLine(box));
                    byte[] snap; int spans; double length; string name;
                    Assert.True(BeamDesignerRebarClipboard.TryGet(out snap, out spans, out length, out name));
                    string file = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".bdrebar");
                    BeamDesignerRebarClipboard.SaveToFile(file, snap, spans, length, name);
                    BeamDesignerRebarClipboard.Clear();
                    BeamBox(designer).SelectedIndex = 0;
                    designer.ApplyGlBarSelection(4, false);
                    Tool(designer, "No hooks").PerformClick();
                    Assert.Equal(2, designer.ReinforcementBar[4].PointNumbers);
                    // Load from file reads the file onto the clipboard and pastes it (its file
                    // dialog is Mono's, which a test cannot answer reliably).
                    Assert.True(BeamDesignerRebarClipboard.TryLoadFromFile(file, out snap, out spans, out length, out name));
                    BeamDesignerRebarClipboard.Set(snap, spans, length, name);
                    Tool(designer, "Paste reinforcement").PerformClick();
                    Assert.Equal(first, AllPoints(designer));
                    Tool(designer, "Save").PerformClick();
                    return 0;
                });
            }
        }

        [Fact]
        public void PasteWithNothingCopiedChangesNothing()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    Tool(designer, "Save").PerformClick();
                    BeamDesignerRebarClipboard.Clear();
                    string[] before = AllPoints(designer);
                    string box = TestEnvironment.AnswerMessageBox(() => Tool(designer, "Paste reinforcement").PerformClick());
                    Assert.Equal("No reinforcement has been copied.", LastLine(box));
                    Assert.Equal(before, AllPoints(designer));
                    Assert.Equal(0, designer.TheFileIsChanged);
                    return 0;
                });
            }
        }

        [Fact]
        public void BeamDesignDataFileIsSavedAndOpened()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(dir);
                    Myglobals.TheFileName = Path.Combine(dir, "portal.Amsf");
                    try
                    {
                        BeamDesignerForm designer = DesignBeam(window);
                        Tool(designer, "Save").PerformClick();
                        // Unlicensed the command refuses; behind the check the data file is
                        // written beside the project.
                        string box = TestEnvironment.AnswerMessageBox(() => Tool(designer, "Save design data").PerformClick());
                        Assert.Equal(MIBEZO.Licensing.LicenseMessages.SaveBlocked(), LastLine(box));
                        string data = Path.Combine(dir, "portalReinforcements");
                        Assert.False(File.Exists(data));
                        AmsDraw.SaveJawaezFile();
                        Assert.True(File.Exists(data));
                        // The bottom bars lose their hooks and are saved so; opening the data
                        // file brings the hooks back.
                        designer.ApplyGlBarSelection(4, false);
                        Tool(designer, "No hooks").PerformClick();
                        Tool(designer, "Save").PerformClick();
                        Assert.Equal(2, window.Main.JaezElement[1].ReinforcementPointNumbers[4]);
                        Tool(designer, "Open design data").PerformClick();
                        Assert.Equal(4, window.Main.JaezElement[1].ReinforcementPointNumbers[4]);
                        Assert.Equal("(-0.15,0.24) (-0.15,0.45) (6.15,0.45) (6.15,0.24)", Points(designer.ReinforcementBar[4]));
                    }
                    finally { Myglobals.TheFileName = ""; }
                    return 0;
                });
            }
        }

        /// <summary>
        /// Column Designer > Bars through stories... with the options set; the table's rows: story
        /// (1 the top one), section, width, height, count, Ø and mm².
        /// </summary>
        static string[] CarryColumnBars(MainWindowFixture window, Action<ColumnDesignerForm.StoryBarsOptions> set)
        {
            TestEnvironment.Menu(window.Main, "Design", "Column Designer");
            ColumnDesignerForm designer = BeamColumnDesignerTests.Find<ColumnDesignerForm>(window.Main);
            ToolStrip strip = (ToolStrip)designer.Controls.Find("toolStrip1", true).Single();
            TestEnvironment.AnswerDialog<SectionPropertyGridForm>(() => strip.Items.Cast<ToolStripItem>().Single(b => b.Text == "Bars through stories...").PerformClick(),
                f => set((ColumnDesignerForm.StoryBarsOptions)f.Controls.OfType<PropertyGrid>().Single().SelectedObject), true);
            return ((DataGridView)designer.Controls.Find("SpansData1", true).Single()).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                .Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Take(8).Select(c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture).Trim()))).ToArray();
        }

        [Fact]
        public void ColumnBarsAreCarriedFromTheTopStoryDown()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    string[] bars = CarryColumnBars(window, o => { o.SmallestBar = 14; o.LargestBar = 16; });
                    // Both storeys carry only the 1 % minimum, 0.01·400·400 = 1600 mm². Of Ø14 and
                    // Ø16 the least steel is 8 Ø16 (1600/201.1 = 7.96, 1608 mm²) against 12 Ø14
                    // (1847 mm²); the top storey takes it and the one below keeps its diameter and
                    // count.
                    Assert.Equal(new[] { "1 |  | C400x400-P | 0.4 | 0.4 | 8 | 16 | 1608", "2 |  | C400x400-P | 0.4 | 0.4 | 8 | 16 | 1608" }, bars);
                    return 0;
                });
            }
            Myglobals.ColumnsGroupDesigner = 0;
        }

        [Fact]
        public void ColumnBarsAreCarriedFromTheBottomStoryUp()
        {
            using (var window = TwoStoreyPortal())
            {
                window.Do(() =>
                {
                    // The second storey's columns (frames 4 and 5) become 300 x 300.
                    var api = new AMSAPI(window.Main);
                    var lower = SectionStoreAccess.EnsureSection(StructuralModelAnalysisBridge.GetFrameSection(4));
                    int k = api.EnsureFrameSection("C300x300-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.3, Width = 0.3 }, lower.Material);
                    var upper = SectionStoreAccess.EnsureSection(k);
                    upper.DesignType = 1; upper.RebarMaterial1 = lower.RebarMaterial1; upper.RebarMaterial2 = lower.RebarMaterial2;
                    upper.CoverTop = 50; upper.CoverBottom = 50; upper.ClearCover = 40;
                    api.SetFrameSection(4, k); api.SetFrameSection(5, k);
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                    string[] bars = CarryColumnBars(window, o => { o.TopToBottom = false; o.SmallestBar = 14; o.LargestBar = 20; });
                    // Only the 1 % minimum governs: 1600 mm² below, 0.01·300·300 = 900 mm² above.
                    // The bottom storey takes its least steel, 8 Ø16 (1608 mm², against 12 Ø14
                    // 1847 or 8 Ø18 2036); the top one may not pass that diameter or count, and its
                    // least is then 8 Ø14 (1232 mm²).
                    Assert.Equal(new[] { "1 |  | C300x300-P | 0.3 | 0.3 | 8 | 14 | 1232", "2 |  | C400x400-P | 0.4 | 0.4 | 8 | 16 | 1608" }, bars);
                    return 0;
                });
            }
            Myglobals.ColumnsGroupDesigner = 0;
        }
    }
}
