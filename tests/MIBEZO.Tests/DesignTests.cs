using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.ShearWallDesigner;
using Xunit;

namespace MIBEZO.Tests
{
    public class DesignTests
    {
        static T WaitFor<T>(Func<T> probe, Thread ui, int tenths = 600) where T : class
        {
            for (int i = 0; i < tenths && ui.IsAlive; i++)
            {
                T found = probe();
                if (found != null) return found;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>Concrete C25 as material 1 and steel fy 400 as material 2 (the first steel one).</summary>
        static void TwoMaterials()
        {
            var concrete = MaterialStoreAccess.EnsureMaterial(1);
            concrete.MType = (int)MIBEZO.Classes.MaterialKind.Concrete;
            concrete.fc = 25;
            var steel = MaterialStoreAccess.EnsureMaterial(2);
            steel.MType = (int)MIBEZO.Classes.MaterialKind.Steel;
            steel.MinYeildFy = 400;
            steel.Elastisity = 200000;
        }

        /// <summary>A 300 x 500 rectangle, covers 50, designed by the beam designer's flexure for M (kN·m).</summary>
        static void DesignRectangle(double m)
        {
            TwoMaterials();
            FrameConcreteDesignModel.WidthRec = 300;
            FrameConcreteDesignModel.HeightRec = 500;
            FrameConcreteDesignModel.CoverTop = 50;
            FrameConcreteDesignModel.CoverBottom = 50;
            FrameConcreteDesignModel.ConcreteMaterial = 1;
            FrameConcreteDesignModel.SteelMaterialID = 2;
            FrameConcreteDesignModel.SteelMaterial2ID = 2;
            FrameConcreteDesignModel.M30 = m;
            FrameConcreteDesignModel.FindReinforcementBeams(1, "R");
        }

        [Fact]
        public void BeamFlexureGivesTheHandCheckedSteelAndFlagsATooSmallSection()
        {
            int code = Globals.codeNo;
            try
            {
                // Default (non-ACI) rectangle: 0.765·fc·b·Z·(d − Z/2) = Mu with d = 450 gives
                // Z = 40.56 mm and As = 0.85·25·300·Z/400 = 646 mm², tension at the bottom for a
                // sagging moment; the top gets the 0.9/fy·b·d minimum (304 mm²).
                Globals.codeNo = (int)ColumnDesignCodeKind.Syrian;
                DesignRectangle(100);
                Assert.Equal(646.4, FrameConcreteDesignModel.ReinforcementAmount2, 0);
                Assert.Equal(303.75, FrameConcreteDesignModel.ReinforcementAmount1, 1);
                // A hogging moment puts the same steel on top.
                DesignRectangle(-100);
                Assert.Equal(646.4, FrameConcreteDesignModel.ReinforcementAmount1, 0);

                // ACI: Rn = Mu/(0.9·b·d²) = 1.829 MPa, ρ = 0.85·fc/fy·(1 − √(1 − 2Rn/(0.85fc))) = 0.004788,
                // As = ρ·b·d = 646 mm².
                Globals.codeNo = (int)ColumnDesignCodeKind.Aci318;
                DesignRectangle(100);
                Assert.Equal(646.4, FrameConcreteDesignModel.ReinforcementAmount2, 0);

                // The bar layout packs it as 4 Ø16 (804 mm²) in the 0.23 m clear width.
                var warnings = new List<string>();
                BeamAutoBarPacker.PackResult bars = BeamAutoBarPacker.Pack(FrameConcreteDesignModel.ReinforcementAmount2, 0.23, 2.5, 16, false, 0, 0, 0, warnings, "Span 1 bottom");
                Assert.True(bars.AsOk && bars.SpacingOk);
                Assert.Equal(4, bars.N1);
                Assert.Equal(16, bars.D1);

                // 600 kN·m is far beyond a 300 x 500 section: both codes report -1 (cannot be designed),
                // and the layout flags it instead of placing bars.
                foreach (ColumnDesignCodeKind kind in new[] { ColumnDesignCodeKind.Syrian, ColumnDesignCodeKind.Aci318 })
                {
                    Globals.codeNo = (int)kind;
                    DesignRectangle(600);
                    Assert.Equal(-1, FrameConcreteDesignModel.ReinforcementAmount1);
                    Assert.Equal(-1, FrameConcreteDesignModel.ReinforcementAmount2);
                }
                bars = BeamAutoBarPacker.Pack(FrameConcreteDesignModel.ReinforcementAmount2, 0.23, 2.5, 16, false, 0, 0, 0, warnings, "Span 1 bottom");
                Assert.False(bars.AsOk);
                Assert.Equal(0, bars.GroupCount);
                Assert.Equal("Span 1 bottom: As inadequate (-1)", warnings.Single());
            }
            finally { Globals.codeNo = code; }
        }

        [Fact]
        public void TBeamWhoseCappedBlockReachesTheWebGetsCompressionSteel()
        {
            int code = Globals.codeNo;
            try
            {
                // T 500 x 600, flange 60, web 300, covers 50: d = 550, ez = 275, and the capped block
                // 0.5·(275·300 + 200·60) = 47250 mm² runs 117.5 mm into the web. It carries
                // 0.765·25·(117.5·300·491.25 + 200·60·520) = 450.5 kN·m with 0.85·25·47250/400 =
                // 2510 mm², so 600 kN·m needs (600 − 450.5)e6/(0.9·400·500) = 830 mm² each side.
                Globals.codeNo = (int)ColumnDesignCodeKind.Syrian;
                TwoMaterials();
                FrameConcreteDesignModel.HeightRec = 600;
                FrameConcreteDesignModel.BF = 500;
                FrameConcreteDesignModel.TF = 60;
                FrameConcreteDesignModel.TW = 300;
                FrameConcreteDesignModel.TWB = 300;
                FrameConcreteDesignModel.CoverTop = 50;
                FrameConcreteDesignModel.CoverBottom = 50;
                FrameConcreteDesignModel.ConcreteMaterial = 1;
                FrameConcreteDesignModel.SteelMaterialID = 2;
                FrameConcreteDesignModel.SteelMaterial2ID = 2;
                FrameConcreteDesignModel.M30 = 600;
                FrameConcreteDesignModel.FindReinforcementBeams(1, "T");
                Assert.Equal(830.4, FrameConcreteDesignModel.ReinforcementAmount1, 0);
                Assert.Equal(3340.6, FrameConcreteDesignModel.ReinforcementAmount2, 0);
            }
            finally { Globals.codeNo = code; }
        }

        [Fact]
        public void Sp63IBeamUnderAHoggingMomentTakesItsDepthToTheTopSteel()
        {
            int code = Globals.codeNo;
            try
            {
                // A symmetric I beam: hogging with the top steel 80 mm in and the bottom 40 mm is
                // the mirror of sagging with the covers swapped; both design with h0 = 600 - 80.
                Globals.codeNo = (int)ColumnDesignCodeKind.Sp63;
                var input = new AmsLiveBeamFlexureInput { SectionType = "I", MemberKind = 1, Fc = 25, Fy = 400, Es = 200000, HeightMm = 600, WidthMm = 300, BfMm = 300, TfMm = 100, TwMm = 200, TwbMm = 200, BfbMm = 300, TfbMm = 100 };
                input.MomentKNm = -150; input.CoverTopMm = 80; input.CoverBottomMm = 40;
                Assert.True(BeamRcCodeBridge.TryFlexure(input, out AmsLiveBeamFlexureResult hogging));
                input.MomentKNm = 150; input.CoverTopMm = 40; input.CoverBottomMm = 80;
                Assert.True(BeamRcCodeBridge.TryFlexure(input, out AmsLiveBeamFlexureResult sagging));
                Assert.True(sagging.AsBot > 0);
                Assert.Equal(sagging.AsBot, hogging.AsTop, 1);
            }
            finally { Globals.codeNo = code; }
        }

        [Fact]
        public void BeamDesignerQuantitiesWeighTheBarsByTheirBentLength()
        {
            using (var designer = new BeamDesignerForm())
            {
                // 3 straight Ø16 of 5 m and 2 Ø16 of 5 m with 0.3 m hooks: 15 + 11.2 = 26.2 m at
                // 16²/162 = 1.580 kg/m gives 41.40 kg in one row.
                designer.ReinforcementBar[1] = new ReinforcementBars { Diameter = 16, Number = 3, PointNumbers = 2 };
                designer.ReinforcementBar[1].PointXR[2] = 5;
                var hooked = new ReinforcementBars { Diameter = 16, Number = 2, PointNumbers = 4 };
                double[] x = { 0, 0, 0, 5, 5 }, z = { 0, 0.3, 0, 0, 0.3 };
                for (int k = 1; k <= 4; k++) { hooked.PointXR[k] = x[k]; hooked.PointZR[k] = z[k]; }
                designer.ReinforcementBar[2] = hooked;
                designer.ReinforcementBarNumber = 2;
                designer.stirrupsNumber = 0;
                List<BeamQuantityRow> rows = BeamDesignQuantities.Build(designer);
                Assert.Single(rows);
                Assert.Equal(41.40, BeamDesignQuantities.TotalWeightKg(rows), 2);
            }
        }

        [Fact]
        public void ShearWallPierGetsHandCheckedShearSteelAndAnOverloadedPierIsInadequate()
        {
            var g = new SwGeometry();   // 3000 x 250, hw 12000
            var m = new SwMaterial();   // f'c 30, fy 420
            var p = new SwPrefs();      // ordinary wall, phi 0.75
            // Vc = 0.27·√30·250·(0.8·3000) = 887.3 kN; ρt = (1200/0.75 − 887.3)/(250·2400·420) = 0.002828.
            var demand = new List<SwDemand> { new SwDemand { Pu = 0, Mu = 0, Vu = 1200e3, Combo = "C1" } };
            SwStoryResult r = SwDesigner.Required(g, m, p, demand, 12);
            Assert.Equal(887.3, r.Vc / 1000, 1);
            Assert.Equal(0.002828, r.RhoHReq, 6);
            Assert.False(r.SectionInadequate);

            // φ·Vn,max = 0.75·0.83·√30·250·2400 = 2045.7 kN, so 3000 kN cannot be carried.
            demand[0].Vu = 3000e3;
            r = SwDesigner.Required(g, m, p, demand, 12);
            Assert.True(r.SectionInadequate);
            Assert.True(r.DcShear > 1);
        }

        /// <summary>
        /// The column designer's rectangular search (ForColumnDesigner.FindReinforcement sets these
        /// inputs and calls FindReinforcement24) on the code limits in force at start-up.
        /// </summary>
        static void DesignColumn(double pKN)
        {
            TwoMaterials();
            Globals.angle = new double[Globals.InteractionCurveNO];
            Globals.Mom = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.PaL = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom2 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            Globals.Mom3 = new double[Globals.InteractionCurveNO, Globals.InteractionPointNO];
            FrameConcreteDesignModel.BarMaxDis = (int)Globals.MaximumSpacingOfReinforcing;
            FrameConcreteDesignModel.WithtPhi = 1;
            FrameConcreteDesignModel.TIEDR = 10;
            FrameConcreteDesignModel.BarDR = 16;
            FrameConcreteDesignModel.BarDRCorner = 16;
            FrameConcreteDesignModel.WidthRec = 400;
            FrameConcreteDesignModel.HeightRec = 400;
            double[] x = { 0, -200, 200, 200, -200 }, y = { 0, 200, 200, -200, -200 };
            for (int k = 1; k <= 4; k++)
            {
                FrameConcreteDesignModel.EDX1R[k] = x[k];
                FrameConcreteDesignModel.EDY1R[k] = y[k];
                FrameConcreteDesignModel.EDCoverR[k] = 40;
            }
            FrameConcreteDesignModel.SteelMaterialID = 2;
            FrameConcreteDesignModel.SteelMaterial2ID = 2;
            FrameConcreteDesignModel.ConcreteMaterial = 1;
            FrameConcreteDesignModel.Ke = 1;
            FrameConcreteDesignModel.P = pKN;
            FrameConcreteDesignModel.M20 = 0;
            FrameConcreteDesignModel.M30 = 0;
            FrameConcreteDesignModel.FindReinforcement24();
        }

        [Fact]
        public void ColumnGetsTheMinimumBarsAndAnOverloadedColumnFails()
        {
            // 400 x 400, cover 40, tie 10, Ø16: the widest layout (4 corner bars, 804 mm²) is under
            // the 1 % minimum, so one bar is added per face: 8 Ø16 = 1608 mm², whose capacity
            // 0.8·0.65·(0.85·25·(160000 − 1608) + 400·1608) = 2085 kN carries 1000 kN.
            DesignColumn(1000);
            Assert.Equal(8, FrameConcreteDesignModel.BarsNumberGet);
            Assert.Equal(8 * Math.PI * 64, FrameConcreteDesignModel.ReinforcementAmount, 1);
            // 5000 kN needs about 16400 mm², above the 8 % maximum (12800 mm²): no design (-1).
            DesignColumn(5000);
            Assert.Equal(-1, FrameConcreteDesignModel.ReinforcementAmount);
        }

        [Fact]
        public void FootingIsSizedForTheSoilAndACapForPunching()
        {
            // Column 0.4 x 0.4 m, P = 100 t, qa = 20 t/m², 1.5 m deep, soil 1.8 and concrete 2.5 t/m³:
            // PT = 100/(1 − 2.15·1.5/20) = 119.2 t needs B² ≥ 5.96 m², so B = L = 2.45 m (5 cm steps)
            // and q = 100/2.45² = 16.66 t/m².
            forFootingDesigner.bC = 0.4; forFootingDesigner.lC = 0.4;
            forFootingDesigner.P = 100; forFootingDesigner.Moment = 0;
            forFootingDesigner.qa = 20; forFootingDesigner.DF = 1.5;
            forFootingDesigner.gamaC = 2.5; forFootingDesigner.gamaS = 1.8;
            forFootingDesigner.f0c = 250; forFootingDesigner.fy = 4000;
            forFootingDesigner.equalExtensions = 1; forFootingDesigner.Positivestresses = 1;
            forFootingDesigner.FixB = 0; forFootingDesigner.FixL = 0;
            forFootingDesigner.BF = 0; forFootingDesigner.LF = 0;
            forFootingDesigner.D1 = 14; forFootingDesigner.D2 = 14;
            forFootingDesigner.Calculate2(1, 0);
            Assert.Equal(2.45, forFootingDesigner.BF, 6);
            Assert.Equal(2.45, forFootingDesigner.LF, 6);
            Assert.Equal(16.66, forFootingDesigner.qMax, 2);
            Assert.True(forFootingDesigner.N1 > 0 && forFootingDesigner.N2 > 0);
            // On soil too weak for the depth (qa = 3 t/m² at 1.5 m) no size works: the footing comes
            // out with a soil pressure above qa, which the footing designer reports as not adequate.
            forFootingDesigner.qa = 3; forFootingDesigner.BF = 0; forFootingDesigner.LF = 0;
            forFootingDesigner.Calculate2(1, 1);
            Assert.True(forFootingDesigner.qMax > forFootingDesigner.qa);

            // Pile cap punching: 200 t on a 0.4 m column, f'c 25: 1961 kN/((1.6 + 4t)·t) ≤ 1.65 MPa
            // first holds at t = 0.400 m (25 mm steps), plus 75 mm cover.
            Assert.Equal(0.475, MIBEZO.Core.Model.PileFoundationDesign.RequiredCapThickness(200, 0.4, 0.4, 25, 0.075), 6);
        }

        /// <summary>
        /// As a new user would: the program starts, the start-up notice is dismissed, a small
        /// portal is analysed and every command of the Design menu is clicked. The concrete frame
        /// design is started for the model's combination; any other dialog is closed again. No
        /// command may throw.
        /// </summary>
        [Fact]
        public void EveryDesignMenuCommandOpensWithoutCrashing()
        {
            TestEnvironment.FreshAppData();
            MethodInfo main = typeof(MainForm).Assembly.GetType("MIBEZO.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            var failures = new List<string>();
            string current = "start";
            ThreadExceptionEventHandler onError = (s, e) => { lock (failures) failures.Add(current + ": " + e.Exception); };
            Application.ThreadException += onError;
            var ui = new Thread(() =>
            {
                try { main.Invoke(null, new object[] { new string[0] }); }
                catch (Exception ex) { lock (failures) failures.Add("(main) " + ex); }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            MainForm shown = null;
            try
            {
                shown = WaitFor(() =>
                {
                    MainForm mf = MainForm.TryGetMainForm();
                    return mf != null && mf.IsHandleCreated && mf.Visible ? mf : null;
                }, ui);
                Assert.NotNull(shown);
                shown.BeginInvoke(new Action(TestEnvironment.KeepAwake));
                // The start-up notice is answered; the model is built once it is gone.
                Form notice = WaitFor(() => TestEnvironment.OpenFormsNow().FirstOrDefault(f => f is StartupTrialDialog), ui);
                TestEnvironment.AnswerStartupNotice(() => notice == null || notice.IsDisposed);

                // An analysed portal (4 m columns, 6 m beam, fixed bases, one load pattern).
                int outcome = (int)shown.Invoke(new Func<int>(() =>
                {
                    var api = new AMSAPI(shown);
                    api.CleanModel();
                    // 30 kN/m (model force unit N) on the beam.
                    TestEnvironment.ConcretePortal(api, 25, SupportType.Fixed, "LIVE-D", "Live", 30000);
                    return shown.ApiRunAnalysis();
                }));
                Assert.Equal(1, outcome);

                ToolStripMenuItem design = (ToolStripMenuItem)shown.Invoke(new Func<ToolStripMenuItem>(() =>
                    shown.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == "Design")));
                List<ToolStripMenuItem> commands = (List<ToolStripMenuItem>)shown.Invoke(new Func<List<ToolStripMenuItem>>(() =>
                    design.DropDownItems.OfType<ToolStripMenuItem>().Where(m => m.Enabled).ToList()));
                Assert.True(commands.Count >= 10);

                bool frameDesignRun = false;
                // The commands' message boxes (e.g. "select a footing first") are closed below.
                using (TestEnvironment.ExpectMessageBoxes())
                foreach (ToolStripMenuItem command in commands)
                {
                    string name = (string)shown.Invoke(new Func<string>(() => command.Text));
                    current = name;
                    Form[] before = (Form[])shown.Invoke(new Func<Form[]>(() => TestEnvironment.OpenFormsNow().ToArray()));
                    bool done = false;
                    shown.BeginInvoke(new Action(() =>
                    {
                        try { command.PerformClick(); }
                        catch (Exception ex) { lock (failures) failures.Add(name + ": " + ex); }
                        done = true;
                    }));
                    // A modal dialog (or a message box) keeps the click from returning: close what opened.
                    var waited = System.Diagnostics.Stopwatch.StartNew();
                    for (int i = 0; waited.Elapsed < TimeSpan.FromMinutes(1) && !done; i++)
                    {
                        Thread.Sleep(100);
                        if (i % 3 != 2) continue;
                        Form[] opened = (Form[])shown.Invoke(new Func<Form[]>(() =>
                            TestEnvironment.OpenFormsNow().Where(f => !before.Contains(f)).ToArray()));
                        foreach (Form f in opened)
                        {
                            if (f is ThreadExceptionDialog) lock (failures) failures.Add(name + ": error dialog");
                            // The concrete frame design is run (Start) for the model's combination
                            // first, once its dialog is shown.
                            if (f is FrameDesignForm && !frameDesignRun)
                            {
                                if (!f.Visible || !TestEnvironment.IsReady(f)) continue;
                                frameDesignRun = true;
                                shown.Invoke(new Action(() => ((Button)f.Controls.Find("button1", true).Single()).PerformClick()));
                                continue;
                            }
                            shown.BeginInvoke(new Action(f.Close));
                        }
                    }
                    Assert.True(done, name + " did not return");
                    // Modeless windows the command opened (after the work it posted to the window)
                    // are closed before the next one.
                    shown.Invoke(new Action(() => { }));
                    shown.Invoke(new Action(() =>
                    {
                        foreach (Form f in TestEnvironment.OpenFormsNow().Where(f => !before.Contains(f)).ToArray())
                            f.Close();
                    }));
                }
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures).Replace("  at ", "  @ "));
                // The frame design run gave the beam (frame 2) bottom steel at midspan and the
                // columns (frames 1 and 3) their bars, for combination 1.
                Assert.True(frameDesignRun);
                var results = StructuralModelAnalysisBridge.FrameResults;
                Assert.True(results.ReinforcementAmountBeam22[2] > 0, "beam midspan steel " + results.ReinforcementAmountBeam22[2]);
                Assert.Equal(1, results.ReinforcementComboBeam22[2]);
                Assert.True(results.ReinforcementAmount1[1] > 0, "column steel " + results.ReinforcementAmount1[1]);
                // The analysed model and its design list are not left to the tests that follow.
                shown.Invoke(new Action(() => { shown.ApiUnlockModelForEdit(); new AMSAPI(shown).CleanModel(); }));
                shown.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(30000), "Program.Main did not return after the main window closed");
            }
            finally
            {
                Application.ThreadException -= onError;
                if (ui.IsAlive) TestEnvironment.CloseWindow(shown, ui);
                Myglobals.IfAnalysis = 0;
                Myglobals.StructureIsBlocked = 0;
                FrameConcreteDesignModel.DesignLoadsCombinationNumber = 0;
                // The closed window's plan box is not left as the drawing target of the next window.
                MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBase = null;
                MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanOverlay = null;
            }
        }

        /// <summary>
        /// One main window on its own STA thread, as the designers find it; the first-run licence
        /// notice is answered with the free version. The model is built and checked on its thread.
        /// </summary>
        sealed class DesignWindow : MainWindowFixture
        {
            /// <summary>A clean model with concrete C25 (2.5 t/m³), steel fy 400 and the pattern LIVE-D.</summary>
            public void Build(Action<AMSAPI, int, int> build)
            {
                Do(() =>
                {
                    // File > New: nothing of an earlier test's model (cases, combinations) is left.
                    Myglobals.TheFileIsChanged = 0;
                    Main.MakeNewFile(0);
                    var api = new AMSAPI(Main);
                    int mat = api.EnsureMaterial("C25-D", 25000, 0.2, 2.5, 400, 500);
                    int steel = api.EnsureMaterial("S400-D", 200000, 0.3, 7.85, 400, 500);
                    var concrete = MaterialStoreAccess.EnsureMaterial(mat);
                    concrete.MType = (int)MIBEZO.Classes.MaterialKind.Concrete;
                    concrete.fc = 25;
                    var rebar = MaterialStoreAccess.EnsureMaterial(steel);
                    rebar.MType = (int)MIBEZO.Classes.MaterialKind.Steel;
                    rebar.MinYeildFy = 400;
                    rebar.Elastisity = 200000;
                    api.EnsureLoadPattern("LIVE-D", "Live");
                    var combo = LoadsStoreAccess.EnsureLoadCombination(1);
                    combo.Name = "COMB1-D";
                    combo.NumberRow = 1;
                    combo.LoadName[1] = "LIVE-D";
                    combo.ScaleFactor[1] = 1.5;
                    LoadsCombination.Number = 1;
                    build(api, mat, Enumerable.Range(1, steel).Count(m => MaterialStoreAccess.EnsureMaterial(m).MType == 0));
                    return 0;
                });
            }
        }

        /// <summary>
        /// The portal of the menu test on pinned bases (no base moments): 4 m columns 400 x 400
        /// and a 6 m beam 300 x 500 under 30 kN/m of the pattern.
        /// </summary>
        static void PinnedPortal(AMSAPI api, int mat)
        {
            int beamSec = api.EnsureFrameSection("B300x500-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
            int colSec = api.EnsureFrameSection("C400x400-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
            int j1 = api.AddJoint(0, 0, 0, 0.01, false), j2 = api.AddJoint(0, 0, 4, 0.01, false);
            int j3 = api.AddJoint(6, 0, 4, 0.01, false), j4 = api.AddJoint(6, 0, 0, 0.01, false);
            api.AddFrame(j1, j2, colSec); int beam = api.AddFrame(j2, j3, beamSec); api.AddFrame(j4, j3, colSec);
            api.SetSupport(j1, SupportType.Pinned); api.SetSupport(j4, SupportType.Pinned);
            api.AddFrameUniformLoadProjected(beam, 1, 30000, ShellLoadDirectionKind.Gravity);
            for (int f = 1; f <= api.FrameCount; f++)
            {
                StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                StructuralModelMutationService.CommitFrame(f);
            }
        }

        static StairForm FindStairDesigner(Control c, int stair)
        {
            var designer = c as StairForm;
            if (designer != null && designer.GlSelectedStair == stair) return designer;
            foreach (Control child in c.Controls)
            {
                StairForm found = FindStairDesigner(child, stair);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Design > Stair Designer on the stair, then its Calculate button: the designer's report data.</summary>
        static StairCalcReportData DesignStair(DesignWindow window, int stair)
        {
            return window.Do(() =>
            {
                window.Main.OpenStairDesignerTab(stair);
                Application.DoEvents();
                StairForm designer = FindStairDesigner(window.Main, stair);
                ((Button)designer.Controls.Find("button1", true).Single()).PerformClick();
                return designer.BuildCalcReportData();
            });
        }

        [Fact]
        public void StairDesignerGivesTheHandCheckedSteelAndFlagsATooThinWaist()
        {
            int code = Globals.codeNo;
            int source = Myglobals.PatternOrCompination;
            Globals.codeNo = (int)ColumnDesignCodeKind.Aci318;
            Myglobals.PatternOrCompination = 0;
            try
            {
                using (var window = new DesignWindow())
                {
                    window.Build((api, mat, steel) =>
                    {
                        // Two straight 4 m stairs at the base level, 1 m wide, covers 25 mm: a 150 mm
                        // waist under 10 kN/m and an 80 mm waist under 100 kN/m.
                        double[] waist = { 0, 0.15, 0.08 }, load = { 0, 10000, 100000 };
                        for (int k = 1; k <= 2; k++)
                        {
                            var sec = StairSectionStoreAccess.Ensure(k);
                            double t = waist[k];
                            sec.LABEL = "ST-D" + k; sec.B = 1.0; sec.D = t; sec.A = t; sec.Material = mat;
                            sec.I33 = t * t * t / 12; sec.I22 = t / 12; sec.AS2 = sec.AS3 = 5 * t / 6; sec.J = t * t * t / 3;
                            sec.ModifiersArea = sec.ModifiersShear2 = sec.ModifiersShear3 = sec.ModifiersTorsional = 1;
                            sec.ModifiersI2 = sec.ModifiersI3 = sec.ModifiersMass = sec.ModifiersWeight = 1;
                            sec.RebarMaterial1 = steel; sec.RebarMaterial2 = steel; sec.CoverTop = 25; sec.CoverBottom = 25;
                            var info = new StairInfo { Name = "ST" + k, SectionIndex = k, Width = 1.0, StepsNumber = 10, Visible = 1 };
                            info.Points.Add(new ArchPoint3D { X = 10 * k, Y = 0, Z = 0 });
                            info.Points.Add(new ArchPoint3D { X = 10 * k + 4, Y = 0, Z = 0 });
                            var stair = window.Main.StairElement[api.AddStair(info)];
                            stair.LoadDNumber = 1;
                            stair.LoadDUniform[1] = load[k];
                            stair.LoadDDirection[1] = 6;
                            stair.LoadDPattern[1] = 0;
                            stair.LoadDType[1] = 1;
                        }
                    });

                    // Simply supported 4 m under 1.5 x 10 kN/m: Mu = 15·4²/8 = 30 kN·m at midspan. On
                    // b = 1000, d = 125: Rn = 30e6/(0.9·1000·125²) = 2.133 MPa,
                    // ρ = 0.85·25/400·(1 − √(1 − 2Rn/21.25)) = 0.005632, As = ρ·b·d = 704 mm², laid as
                    // 5 Ø14 (the designer's default bar).
                    StairCalcReportData stair = DesignStair(window, 1);
                    Assert.True(stair.HasDesign);
                    Assert.Equal(30, stair.Spans[0].MomentPosMid, 3);
                    Assert.Equal(704, stair.Spans[0].AsBottom);
                    Assert.Equal("5∅14", stair.Spans[0].BarsBottom);
                    // 300 kN·m on an 80 mm waist cannot be designed: the span is marked -1 and gets no bars.
                    StairCalcReportData thin = DesignStair(window, 2);
                    Assert.Equal(-1, thin.Spans[0].AsBottom);
                    Assert.Equal("", thin.Spans[0].BarsBottom);
                }
            }
            finally
            {
                Globals.codeNo = code;
                Myglobals.PatternOrCompination = source;
            }
        }

        [Fact]
        public void PileCapSharesTheColumnReactionEquallyAmongItsPiles()
        {
            using (var window = new DesignWindow())
            {
                window.Build((api, mat, steel) =>
                {
                    PinnedPortal(api, mat);
                    // A 2 x 2 group at 1.5 m drawn at the left column's base.
                    var definition = PileFoundationStoreAccess.DefinitionOrDefault();
                    definition.Layout = 1; definition.Nx = 2; definition.Ny = 2; definition.Sx = 1.5; definition.Sy = 1.5;
                    PileFoundationGeometry.ApplySuggestedCap(definition);
                    string error;
                    Assert.True(PileFoundationPlacement.PlaceAt(0, 0, 0, out error), error);
                });
                Assert.Equal(1, window.Do(() => window.Main.ApiRunAnalysis()));

                // Design > Pile Foundation Design, Calculate for COMB1-D: the column carries half the
                // beam load, 1.5·30·6/2 = 135 kN = 13.5 t (tons of 10 kN), shared by 4 piles as
                // 3.375 t of compression each; no moments at a pinned base.
                string report = window.Do(() =>
                {
                    using (var form = new PileFoundationDesignForm())
                    {
                        form.Show(window.Main);
                        form.Controls.OfType<Button>().Single().PerformClick();
                        return form.Controls.OfType<TextBox>().Single(t => t.Multiline).Text;
                    }
                });
                Assert.Contains("Column axial: 13.5 t", report);
                string[] piles = report.Split('\n').Where(l => l.Contains("  P=")).ToArray();
                Assert.Equal(4, piles.Length);
                Assert.All(piles, l => Assert.Contains("P=3.375  compression", l));
            }
        }

        [Fact]
        public void PileFoundationDesignInputBoxesEachHaveTheirOwnPlace()
        {
            using (var main = TestEnvironment.NewProject())
            using (var form = new PileFoundationDesignForm())
            {
                // The eight input boxes and the report: no two of them overlap.
                TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
                Assert.Equal(9, boxes.Length);
                foreach (TextBox a in boxes)
                    Assert.DoesNotContain(boxes, b => b != a && a.Bounds.IntersectsWith(b.Bounds));
            }
        }

        [Fact]
        public void AssigningAPileCapDefinitionLeavesTheOtherCapsOfTheOldDefinitionAsTheyWere()
        {
            using (var window = new DesignWindow())
            {
                window.Build((api, mat, steel) =>
                {
                    PinnedPortal(api, mat);
                    // Two caps of the default definition, one at each column base.
                    var first = PileFoundationStoreAccess.DefinitionOrDefault();
                    string error;
                    Assert.True(PileFoundationPlacement.PlaceAt(0, 0, 0, out error), error);
                    Assert.True(PileFoundationPlacement.PlaceAt(6, 0, 0, out error), error);
                    // A second definition 1 m larger each way, assigned to the selected left cap only.
                    var larger = PileFoundationStoreAccess.Add(first);
                    larger.Name = "PF2";
                    larger.CapLength = first.CapLength + 1;
                    larger.CapWidth = first.CapWidth + 1;
                    var caps = StructuralModelStore.Instance.Model.PileFoundations.Where(p => p != null && !p.IsDefinition).ToArray();
                    Assert.Equal(2, caps.Length);
                    StructuralModelAnalysisBridge.SetShellSelected(caps[0].ShellIndex, 1);
                    Assert.Equal(1, PileFoundationPlacement.AssignDefinitionToSelected(larger.Index, out error));
                    // The right cap keeps the sizes of the first definition.
                    MIBEZO.Classes.StructuralFooting right, left;
                    Assert.True(FootingStoreAccess.TryGetFooting(caps[1].FootingSectionIndex, out right));
                    Assert.Equal(first.CapLength, right.Length, 6);
                    Assert.Equal(first.CapWidth, right.Width, 6);
                    Assert.True(FootingStoreAccess.TryGetFooting(caps[0].FootingSectionIndex, out left));
                    Assert.Equal(larger.CapLength, left.Length, 6);
                });
            }
        }

        [Fact]
        public void QuantitiesListTheConcreteOfTheGroupedBeamAndColumns()
        {
            using (var window = new DesignWindow())
            {
                window.Build((api, mat, steel) =>
                {
                    PinnedPortal(api, mat);
                    // The project explorer's Assign Beam/Column Groups build the groups the
                    // designers and the quantities read.
                    window.Main.RunExplorerAction("action:beamGroups");
                    window.Main.RunExplorerAction("action:columnGroups");
                });
                string[] concrete = window.Do(() =>
                {
                    Assert.Equal(1, Jaez.Number);
                    Assert.Equal(2, Aamood.Number);
                    // Design > Bar Schedule opens the quantities on the bar schedule.
                    ToolStripMenuItem design = window.Main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == "Design");
                    design.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == "Bar Schedule...").PerformClick();
                    Application.DoEvents();
                    ProjectQuantitiesForm quantities = TestEnvironment.OpenFormsNow().OfType<ProjectQuantitiesForm>().Single();
                    TabControl tabs = quantities.Controls.OfType<TabControl>().Single();
                    Assert.Equal(0, tabs.SelectedIndex);
                    DataGridView grid = tabs.TabPages[2].Controls.OfType<DataGridView>().Single();
                    string[] rows = grid.Rows.Cast<DataGridViewRow>()
                        .Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
                    quantities.Close();
                    return rows;
                });
                // 0.3·0.5·6 + 2·0.4·0.4·4 = 0.9 + 1.28 = 2.18 m³ of C25.
                Assert.StartsWith("C25-D | 2.18 | ", concrete.Single());
            }
        }
    }
}
