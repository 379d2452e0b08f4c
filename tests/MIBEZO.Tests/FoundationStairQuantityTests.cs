/*
 * Builds small models through AMSAPI and the store accessors and opens the stair, footing and
 * shear-wall pier designers from the Design menu, along with the project quantities and response
 * spectrum forms. Their results are checked against hand calculations written beside the asserts.
 * NewModel makes a fresh file with a concrete and a steel material, LiveCombination adds one load
 * pattern and a one-row combination, and StairInDesigner builds on both. Most tests run their
 * steps inside MainWindowFixture.Do and take back the lambda's value. Tests that change static
 * settings, such as the design code, pattern-or-combination choice or spectrum type, restore them
 * in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.ShearWallDesigner;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>The stair, footing and pier designers, the project quantities and the spectrum functions on a model.</summary>
    public class FoundationStairQuantityTests
    {
        /// <summary>File > New with concrete C25 (25 kN/m³) and steel fy 400; returns the concrete.</summary>
        internal static int NewModel(MainWindowFixture window, out int steel)
        {
            // The changed flag is cleared before MakeNewFile so the new file starts from an
            // unchanged project.
            Myglobals.TheFileIsChanged = 0;
            window.Main.MakeNewFile(0);
            var api = new AMSAPI(window.Main);
            int mat = api.EnsureMaterial("C25-F", 25000, 0.2, 25, 400, 500);
            int rebar = api.EnsureMaterial("S400-F", 200000, 0.3, 78.5, 400, 500);
            // Besides the constructor arguments, the stored records are set to concrete with fc 25
            // and 25 kN/m³ and to steel with fy 400 and E 200000, the values the hand calculations
            // below use.
            var c = MaterialStoreAccess.EnsureMaterial(mat);
            c.MType = (int)MIBEZO.Classes.MaterialKind.Concrete; c.fc = 25; c.WperV = 25;
            var s = MaterialStoreAccess.EnsureMaterial(rebar);
            s.MType = (int)MIBEZO.Classes.MaterialKind.Steel; s.MinYeildFy = 400; s.Elastisity = 200000;
            // The number of materials from 1 to rebar whose MType is 0 is handed back as the rebar
            // material number given to the stair section.
            steel = Enumerable.Range(1, rebar).Count(m => MaterialStoreAccess.EnsureMaterial(m).MType == 0);
            return mat;
        }

        /// <summary>The pattern LIVE-F and COMB1-F = 1.0 LIVE-F; returns the pattern.</summary>
        internal static int LiveCombination(AMSAPI api)
        {
            // The pattern number returned is passed on as pat − 1 wherever a zero-based pattern
            // index is wanted.
            int pat = api.EnsureLoadPattern("LIVE-F", "Live");
            var combo = LoadsStoreAccess.EnsureLoadCombination(1);
            // The combination's arrays are used from index 1: one row, LIVE-F at factor 1.0;
            // LoadsCombination.Number = 1 makes it the only combination counted.
            combo.Name = "COMB1-F"; combo.NumberRow = 1; combo.LoadName[1] = "LIVE-F"; combo.ScaleFactor[1] = 1.0;
            LoadsCombination.Number = 1;
            return pat;
        }

        /// <summary>
        /// Yields c itself if it is a T, then every T among its descendants depth first; Hosted
        /// takes the first or null, so a missing designer shows up as null.
        /// </summary>
        static System.Collections.Generic.IEnumerable<T> All<T>(Control c) where T : Control
        {
            if (c is T found) yield return found;
            foreach (Control child in c.Controls)
                foreach (T inner in All<T>(child)) yield return inner;
        }

        internal static T Hosted<T>(Control c) where T : Control { return All<T>(c).FirstOrDefault(); }

        internal static void Design(MainForm main, string command)
        {
            // Menu texts are compared with ampersands removed so a mnemonic in the Design caption
            // still matches; the command's text must match exactly once, and DoEvents lets the
            // opened designer be created before it is searched for.
            ToolStripMenuItem design = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == "Design");
            design.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == command).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// A straight 4 m stair under 10 kN/m of the live pattern, whose combination is factor x
        /// that pattern, opened in Design > Stair Designer.
        /// </summary>
        internal static StairForm StairInDesigner(MainWindowFixture window, double factor)
        {
            int steel, mat = NewModel(window, out steel);
            var api = new AMSAPI(window.Main);
            LiveCombination(api);
            // The factor is overwritten after LiveCombination so the design load comes to factor ×
            // 10 kN/m, e.g. 1.5 × 10 = 15 kN/m.
            LoadsStoreAccess.EnsureLoadCombination(1).ScaleFactor[1] = factor;
            // A straight 4 m stair, 1 m wide, 150 mm waist, covers 25 mm, under 10 kN/m.
            var sec = StairSectionStoreAccess.Ensure(1);
            sec.LABEL = "ST-F"; sec.B = 1.0; sec.D = 0.15; sec.A = 0.15; sec.Material = mat;
            // Properties per metre of width with d = 0.15: I33 = 0.15³/12 = 2.8125e-4 m⁴, I22 =
            // 1³·0.15/12 = 0.0125 m⁴, J = 0.15³/3 = 1.125e-3 m⁴.
            sec.I33 = 0.15 * 0.15 * 0.15 / 12; sec.I22 = 0.15 / 12; sec.AS2 = sec.AS3 = 0.125; sec.J = 0.15 * 0.15 * 0.15 / 3;
            sec.ModifiersArea = sec.ModifiersShear2 = sec.ModifiersShear3 = sec.ModifiersTorsional = 1;
            sec.ModifiersI2 = sec.ModifiersI3 = sec.ModifiersMass = sec.ModifiersWeight = 1;
            sec.RebarMaterial1 = steel; sec.RebarMaterial2 = steel; sec.CoverTop = 25; sec.CoverBottom = 25;
            var info = new StairInfo { Name = "ST1", SectionIndex = 1, Width = 1.0, StepsNumber = 10, Visible = 1 };
            // The two end points, both at z = 0 and 4 m apart along X, give the 4 m span.
            info.Points.Add(new ArchPoint3D { X = 10, Y = 0, Z = 0 });
            info.Points.Add(new ArchPoint3D { X = 14, Y = 0, Z = 0 });
            int index = api.AddStair(info);
            var stair = window.Main.StairElement[index];
            // One distributed load of 10000 N/m (10 kN/m) on pattern index 0, the zero-based place
            // of LIVE-F.
            stair.LoadDNumber = 1; stair.LoadDUniform[1] = 10000; stair.LoadDDirection[1] = 6;
            stair.LoadDPattern[1] = 0; stair.LoadDType[1] = 1;
            // The stair picked for its properties, then Design > Stair Designer; the combination
            // picked last in another project (the second) is not in this one.
            Stair.SelectedforProp = index;
            // Combination 1 is COMB1-F, so the designer picks up the factored live load.
            Myglobals.SelectedLoadCompination = 1;
            Design(window.Main, "Stair Designer");
            // Null here means the designer did not open, and the calls that follow fail.
            return Hosted<StairForm>(window.Main);
        }

        [Fact]
        public void StairDesignerOpensAtTheProgramStartAndDesignsTheSelectedStair()
        {
            // The design code and the pattern-or-combination choice are static; ACI 318 and 0 are
            // set for this test and put back in finally.
            int code = Globals.codeNo, source = Myglobals.PatternOrCompination;
            Globals.codeNo = (int)ColumnDesignCodeKind.Aci318;
            Myglobals.PatternOrCompination = 0;
            // The shared point arrays as the program starts: not yet allocated.
            typeof(MainForm).Assembly.GetType("MIBEZO.Core.Model.LegacyPointTempAllocator")
                .GetField("_capacity", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, 0);
            // The allocator's private capacity is zeroed by reflection and the point arrays
            // nulled, as at program start, so the designer has to work from unallocated arrays.
            Myglobals.PointXTemp = Myglobals.PointYTemp = Myglobals.PointZTemp = null;
            Myglobals.PointNumbersTemp = 0;
            try
            {
                using (var window = new MainWindowFixture())
                {
                    StairCalcReportData report = window.Do(() =>
                    {
                        // Calculate.
                        StairForm designer = StairInDesigner(window, 1.5);
                        ((Button)designer.Controls.Find("button1", true).Single()).PerformClick();
                        // button1 runs the calculation; BuildCalcReportData then collects what it
                        // left in the form.
                        return designer.BuildCalcReportData();
                    });
                    // Simply supported 4 m under 1.5 x 10 kN/m: Mu = 15·4²/8 = 30 kN·m; on b = 1000,
                    // d = 125 (ACI) As = 704 mm².
                    Assert.True(report.HasDesign);
                    Assert.Equal(30, report.Spans[0].MomentPosMid, 3);
                    // AsBottom is compared exactly, so its rounding to whole mm² is part of what
                    // is checked.
                    Assert.Equal(704, report.Spans[0].AsBottom);
                }
            }
            finally
            {
                Globals.codeNo = code;
                Myglobals.PatternOrCompination = source;
            }
        }

        [Fact]
        public void FootingDesignerSizesTheSelectedFootingForItsBearingPressure()
        {
            using (var window = new MainWindowFixture())
            {
                string report = window.Do(() =>
                {
                    int steel, mat = NewModel(window, out steel);
                    var api = new AMSAPI(window.Main);
                    int pat = LiveCombination(api);
                    // A 3 m column 400 x 400 on a fixed base under 1000 kN of the pattern.
                    int col = api.EnsureFrameSection("C400-F", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                    int b = api.AddJoint(0, 0, 0, 0.01, false), t = api.AddJoint(0, 0, 3, 0.01, false);
                    api.AddFrame(b, t, col);
                    api.SetSupport(b, SupportType.Fixed);
                    // The force is given in N: −1e6 in z is 1000 kN downward at the column top on
                    // the zero-based pattern pat − 1.
                    api.SetJointForce(t, pat - 1, 0, 0, -1e6);
                    // A footing plate on pinned corners round the base: soil qa 200 kN/m², 18 kN/m³,
                    // founded 1.5 m deep.
                    var soil = SoilStoreAccess.EnsureSoil(1);
                    soil.Name = "SOIL-F"; soil.Capacity = 200; soil.WeightPerVolume = 18;
                    var footing = FootingStoreAccess.EnsureFooting(1);
                    footing.Name = "F-F"; footing.MaterialIndex = mat; footing.Material2Index = 2; footing.Thickness = 0.6;
                    footing.SoilIndex = 1; footing.BaseLevel = -1.5;
                    var slab = SlabStoreAccess.EnsureSlab(1);
                    slab.Name = "S-F"; slab.MaterialIndex = mat; slab.Thickness = 0.6; slab.SlabThickness = 0.6;
                    var corners = new[] { api.AddJoint(-1, -1, 0, 0.01, false), api.AddJoint(1, -1, 0, 0.01, false), api.AddJoint(1, 1, 0, 0.01, false), api.AddJoint(-1, 1, 0, 0.01, false) };
                    foreach (int j in corners) api.SetSupport(j, SupportType.Pinned);
                    int shell = api.AddShell(corners, ShellKind.Slab, 1);
                    StructuralModelAnalysisBridge.SetShellType(shell, 4);
                    StructuralModelAnalysisBridge.SetShellSection(shell, 1);
                    StructuralModelAnalysisBridge.SetShellMeshEdgeRestraint(shell, 1);
                    // The analysis must return 1 before the designer opens, because the footing is
                    // sized from its results.
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                    // The footing selected, Design > Footing Designer, then its Design button.
                    StructuralModelAnalysisBridge.SetShellSelected(shell, 1);
                    // Selecting the shell is what points the designer at this footing.
                    Design(window.Main, "Footing Designer");
                    FoundationDesignForm designer = Hosted<FoundationDesignForm>(window.Main);
                    All<Button>(designer).Single(x => x.Text == "Design").PerformClick();
                    // The design report is the designer's only multiline text box.
                    string text = All<TextBox>(designer).Single(x => x.Multiline).Text;
                    // Applied to the model, the footing keeps its size for the settlement check.
                    All<Button>(designer).Single(x => x.Text == "Apply to model").PerformClick();
                    var errors = new System.Collections.Generic.List<string>();
                    var warnings = new System.Collections.Generic.List<string>();
                    // The settlement check lists errors and warnings; having no missing BF/LF
                    // warning shows Apply to model wrote the size back to the footing.
                    forFootingDesigner.ValidateSettlementSetup(errors, warnings);
                    Assert.DoesNotContain(warnings, w => w.StartsWith("Footings missing BF/LF"));
                    return text;
                });
                // P = 100 t, qa = 20 t/m², Df = 1.5 m, soil 1.8 and concrete 2.5 t/m³:
                // PT = 100/(1 − 2.15·1.5/20) = 119.2 t needs B² ≥ 5.96 m², so B = L = 2.45 m and
                // q = 100/2.45² = 16.66 t/m².
                Assert.Contains("P = 100.0", report);
                // Worked: 2.15 is the mean of 1.8 and 2.5; 1 − 2.15·1.5/20 = 0.83875 and
                // 100/0.83875 = 119.2 t; 119.2/20 = 5.96 m² and √5.96 = 2.441, rounded up to 2.45;
                // 100/2.45² = 100/6.0025 = 16.66.
                Assert.Contains("L × B × H (m): 2.450 × 2.450", report);
                Assert.Contains("qmax / qmin = 16.66", report);
            }
        }

        [Fact]
        public void PierDesignerOpensOnThePierOfTheSelectedWall()
        {
            using (var window = new MainWindowFixture())
            {
                ShearWallPierForm pier = window.Do(() =>
                {
                    int steel, mat = NewModel(window, out steel);
                    var api = new AMSAPI(window.Main);
                    int pat = LiveCombination(api);
                    // One 3 m story; a 4 m long, 250 mm wall on fixed bases, pier P1, 100 kN along it at the top.
                    api.SetStories(0, new[] { new StoryDefinition("S1-F", 3) });
                    var ws = WallStoreAccess.EnsureWall(1);
                    ws.Name = "W25-F"; ws.MaterialIndex = mat; ws.Thickness = 0.25;
                    int a = api.AddJoint(10, 0, 0, 0.01, false), b = api.AddJoint(14, 0, 0, 0.01, false);
                    int c = api.AddJoint(14, 0, 3, 0.01, false), d = api.AddJoint(10, 0, 3, 0.01, false);
                    int wall = api.AddShell(new[] { a, b, c, d }, ShellKind.Wall, 1);
                    api.SetSupport(a, SupportType.Fixed);
                    api.SetSupport(b, SupportType.Fixed);
                    // 100000 N, i.e. 100 kN, in x, along the wall's length, at the top joint d on
                    // the zero-based pattern.
                    api.SetJointForce(d, pat - 1, 100000, 0, 0);
                    // The label is registered in the catalog and then given to the wall shell, so
                    // the designer reaches P1 from the selected wall.
                    PierLabelCatalog.Add("P1");
                    PierLabelCatalog.Set(wall, "P1");
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                    StructuralModelAnalysisBridge.SetShellSelected(wall, 1);
                    Design(window.Main, "Shear Wall Pier Designer");
                    return Hosted<ShearWallPierForm>(window.Main);
                });
                Assert.Equal("P1", pier.PierName);
                // 4 x 0.25 x 3 = 3.00 m³ of concrete in the pier.
                string summary = window.Do(() => Hosted<Label>(pier.Controls.OfType<SplitContainer>().Single().Panel2).Text);
                Assert.True(window.Do(() => pier.RowCount) > 0, summary);
                Assert.Contains("Pier P1:", summary);
                Assert.Contains("concrete 3.00 m3", summary);
            }
        }

        [Fact]
        public void FootingWithManySupportsInsideTakesTheSupportNearestItsCentre()
        {
            using (var window = new MainWindowFixture())
            {
                window.Do(() =>
                {
                    int steel, mat = NewModel(window, out steel);
                    var api = new AMSAPI(window.Main);
                    var slab = SlabStoreAccess.EnsureSlab(1);
                    slab.Name = "S-F"; slab.MaterialIndex = mat; slab.Thickness = 0.6; slab.SlabThickness = 0.6;
                    // A 4 x 4 m footing plate with 25 pinned joints inside it on a 0.8 m grid.
                    var corners = new[] { api.AddJoint(-2, -2, 0, 0.01, false), api.AddJoint(2, -2, 0, 0.01, false), api.AddJoint(2, 2, 0, 0.01, false), api.AddJoint(-2, 2, 0, 0.01, false) };
                    int shell = api.AddShell(corners, ShellKind.Slab, 1);
                    StructuralModelAnalysisBridge.SetShellType(shell, 4);
                    // Joints at 0.8 m steps from −1.6 to 1.6 in both directions give 25 pinned
                    // supports inside the 4 m plate; centre keeps the one at (0,0).
                    int centre = 0;
                    for (int x = -2; x <= 2; x++)
                        for (int y = -2; y <= 2; y++)
                        {
                            int j = api.AddJoint(0.8 * x, 0.8 * y, 0, 0.01, false);
                            api.SetSupport(j, SupportType.Pinned);
                            if (x == 0 && y == 0) centre = j;
                        }
                    // All 25 supports lie on one plate, so findFootings must report one footing
                    // and record at index 1 the centre joint, at distance 0 from the plate's
                    // centre against at least 0.8 for any other.
                    forFootingDesigner.findFootings();
                    Assert.Equal(1, forFootingDesigner.FootingNumber);
                    Assert.Equal(centre, forFootingDesigner.JointInFooting[1]);
                    return 0;
                });
            }
        }

        [Fact]
        public void QuantitiesCountTheConcreteOfSlabsAndWalls()
        {
            using (var window = new MainWindowFixture())
            {
                string[] rows = window.Do(() =>
                {
                    int steel, mat = NewModel(window, out steel);
                    var api = new AMSAPI(window.Main);
                    var slab = SlabStoreAccess.EnsureSlab(1);
                    slab.Name = "S20-F"; slab.MaterialIndex = mat; slab.Thickness = 0.2; slab.SlabThickness = 0.2;
                    var wall = WallStoreAccess.EnsureWall(1);
                    wall.Name = "W25-F"; wall.MaterialIndex = mat; wall.Thickness = 0.25;
                    // A 6 x 5 m slab at 4 m and a 3.5 m long, 3 m high wall.
                    Assert.True(api.AddShell(new[] { api.AddJoint(0, 0, 4, 0.01, false), api.AddJoint(6, 0, 4, 0.01, false), api.AddJoint(6, 5, 4, 0.01, false), api.AddJoint(0, 5, 4, 0.01, false) }, ShellKind.Slab, 1) > 0);
                    Assert.True(api.AddShell(new[] { api.AddJoint(10, 0, 0, 0.01, false), api.AddJoint(13.5, 0, 0, 0.01, false), api.AddJoint(13.5, 0, 3, 0.01, false), api.AddJoint(10, 0, 3, 0.01, false) }, ShellKind.Wall, 1) > 0);
                    Design(window.Main, "Project Quantities...");
                    ProjectQuantitiesForm quantities = TestEnvironment.OpenFormsNow().OfType<ProjectQuantitiesForm>().Single();
                    // The third tab holds the concrete totals per material; each row is joined
                    // with " | " in invariant culture so decimals read with points.
                    DataGridView grid = quantities.Controls.OfType<TabControl>().Single().TabPages[2].Controls.OfType<DataGridView>().Single();
                    string[] shown = grid.Rows.Cast<DataGridViewRow>()
                        .Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(x => Convert.ToString(x.Value, CultureInfo.InvariantCulture)))).ToArray();
                    // The form is closed inside Do so it does not stay open after the test.
                    quantities.Close();
                    return shown;
                });
                // 6·5·0.2 + 3.5·3·0.25 = 6 + 2.625 = 8.625 m³, at 25 kN/m³ 215.625 kN.
                Assert.Equal("C25-F | 8.625 | 215.625", rows.Single());
            }
        }

        [Fact]
        public void AsceSpectrumConvertsTheDefaultParametersToTheDesignSpectrum()
        {
            // The spectrum type and EditOrNew are static settings read by the form; they are set
            // to the ASCE 7-16 entry and 1 here and restored in finally.
            int type = Spectrum.TypeT, mode = Myglobals.EditOrNew;
            Spectrum.TypeT = SpectrumCodeCatalog.Asce716;
            Myglobals.EditOrNew = 1;
            try
            {
                using (var form = new ResponseSpectrumForm())
                {
                    // Convert to points fills the grid from the default parameters; the new-row
                    // placeholder is skipped and each cell is parsed with invariant culture into
                    // (T, Sa) pairs.
                    form.Controls.OfType<Button>().Single(b => b.Text == "Convert to points").PerformClick();
                    double[][] points = form.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                        .Select(r => new[] { double.Parse((string)r.Cells[0].Value, CultureInfo.InvariantCulture), double.Parse((string)r.Cells[1].Value, CultureInfo.InvariantCulture) }).ToArray();
                    // Ss 2.29, S1 0.869, site A (Fa = Fv = 0.8): SDS = 2/3·0.8·2.29 = 1.22133,
                    // SD1 = 2/3·0.8·0.869 = 0.46347, T0 = 0.2·SD1/SDS = 0.0759 s, Ts = 0.3795 s;
                    // Sa = 0.4·SDS = 0.48853 at T = 0, SDS on the plateau, SD1/0.6 = 0.77244 at 0.6 s.
                    Assert.Equal(new[] { 0, 0.48853 }, points[0].Select(v => Math.Round(v, 5)));
                    // From unrounded values: T0 = 0.2·0.463467/1.221333 = 0.075895 → 0.0759, Ts =
                    // 0.463467/1.221333 = 0.37948 → 0.3795, and 0.463467/0.6 = 0.772444 → 0.77244.
                    Assert.Equal(new[] { 0.0759, 1.22133 }, new[] { Math.Round(points[1][0], 4), Math.Round(points[1][1], 5) });
                    Assert.Equal(new[] { 0.3795, 1.22133 }, new[] { Math.Round(points[2][0], 4), Math.Round(points[2][1], 5) });
                    Assert.Equal(new[] { 0.6, 0.77244 }, points[3].Select(v => Math.Round(v, 5)));
                }
            }
            finally
            {
                Spectrum.TypeT = type;
                Myglobals.EditOrNew = mode;
            }
        }
    }
}
