using System;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    public class BeamColumnDesignerTests
    {
        /// <summary>
        /// An analysed portal on pinned bases: 4 m columns 400 x 400, a 6 m beam 300 x 500 under
        /// 20 kN/m of DEAD, one combination 1.5 DEAD; beam and column groups assigned.
        /// </summary>
        internal static MainWindowFixture AnalysedPortal()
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

        internal static T Find<T>(Control c) where T : Control
        {
            if (c is T) return (T)c;
            foreach (Control child in c.Controls)
            {
                T found = Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        internal static System.Collections.Generic.IEnumerable<T> FindAll<T>(Control c) where T : Control
        {
            if (c is T) yield return (T)c;
            foreach (Control child in c.Controls)
                foreach (T found in FindAll<T>(child)) yield return found;
        }

        static string[] Rows(DataGridView grid)
        {
            return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => string.Join(" | ", r.Cells.Cast<DataGridViewCell>()
                .Select(c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
        }

        /// <summary>Design > Beam Designer on the portal's beam, then its Design button (ACI 318).</summary>
        static BeamDesignerForm DesignBeam(MainWindowFixture window)
        {
            TestEnvironment.Menu(window.Main, "Design", "Beam Designer");
            BeamDesignerForm designer = Find<BeamDesignerForm>(window.Main);
            designer.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripButton>().Single(b => b.Text == "Design").PerformClick();
            return designer;
        }

        [Fact]
        public void BeamDesignerGivesTheHandCheckedSteel()
        {
            int code = Globals.codeNo;
            Globals.codeNo = (int)ColumnDesignCodeKind.Aci318;
            try
            {
                using (var window = AnalysedPortal())
                {
                    string[] table = window.Do(() => Rows(Find<DataGridView>(DesignBeam(window))));
                    // Moment distribution at the top joints (pinned bases, no sway): beam 2EI/L =
                    // 2·3.125/6 = 1.042, column 3EI/h = 3·2.133/4 = 1.600 (×10⁻³), so the beam end keeps
                    // 90·(1 − 1.042/2.642) = 54.5 of wL²/12 = 90 kN·m and midspan has
                    // 1.5·20·6²/8 − 54.5 = 80.5 kN·m.
                    string[] row = table.Single().Split('|').Select(c => c.Trim()).ToArray();
                    double m = double.Parse(row[5], System.Globalization.CultureInfo.InvariantCulture);
                    Assert.InRange(m, 80.5 * 0.99, 80.5 * 1.01);
                    // ACI on b = 300, d = 450: Rn = M/(0.9·b·d²), ρ = 0.85·25/400·(1 − √(1 − 2Rn/21.25)),
                    // As = ρ·b·d (517 mm² at 80.7 kN·m).
                    double rn = m * 1e6 / (0.9 * 300 * 450 * 450);
                    double As = 0.85 * 25 / 400 * (1 - Math.Sqrt(1 - 2 * rn / 21.25)) * 300 * 450;
                    Assert.Equal(Math.Round(As), double.Parse(row[6], System.Globalization.CultureInfo.InvariantCulture), 0);
                    // At the column faces (36.9 kN·m) the ACI minimum governs the top:
                    // max(3√(fc psi)/fy psi, 200/fy psi)·b·d = 0.003439·300·450 = 464 mm².
                    Assert.Equal("464", row[4]);
                    // Bars provided: 4 Ø14 (616 mm²) at the bottom, Ø8 stirrups.
                    Assert.Equal("4 D 14", row[9]);
                    Assert.StartsWith("1Φ8/", row[10]);
                }
            }
            finally { Globals.codeNo = code; }
        }

        [Fact]
        public void TeeBeamTorsionPerimeterRunsRoundTheFlangeUndersides()
        {
            // A tee 600 deep with an 800 x 120 flange on a 300 web: the outside faces are the
            // flange top 800, two flange edges 2 x 120, two undersides 2 x 250, two web sides
            // 2 x 480 and the web bottom 300, so Pcp = 2(h + bf) = 2800 mm.
            var input = new AmsLiveBeamShearInput
            {
                SectionType = "T", HeightMm = 600, WidthMm = 300, BfMm = 800, TfMm = 120, TwMm = 300, TwbMm = 300,
                CoverTopMm = 40, CoverBottomMm = 40, CoverSideMm = 40, Fc = 25, Fy = 400
            };
            Assert.True(AmsLiveBeamRc.TrySectionCore(input, out _, out _, out double acp, out double pcp, out _, out _));
            Assert.Equal(300 * 600 + 500 * 120, acp, 6);
            Assert.Equal(2800, pcp, 6);
        }

        [Fact]
        public void CrackWidthWithNoCoverSetTakesTheDefaultCoverThroughout()
        {
            // An unset bottom cover is 50 mm for the depth, so the bar spacing and dc take 50 too.
            var input = new AmsLiveBeamCrackInput
            {
                WidthMm = 300, HeightMm = 500, AsBotMm2 = 616, BarDiamMm = 14, MomentKNm = 80,
                FyMPa = 400, EsMPa = 200000, WmaxMm = 0.3
            };
            AmsLiveBeamCrackResult unset = AmsLiveBeamServiceability.CrackWidth(input);
            input.CoverBotMm = 50;
            AmsLiveBeamCrackResult set = AmsLiveBeamServiceability.CrackWidth(input);
            Assert.True(unset.Computed);
            Assert.Equal(set.SpacingMm, unset.SpacingMm, 9);
            Assert.Equal(set.Wmm, unset.Wmm, 9);
        }

        [Fact]
        public void BeamDetailingShowsTheBarsTheBeamDesignerStored()
        {
            using (var window = AnalysedPortal())
            {
                window.Do(() =>
                {
                    BeamDesignerForm designer = DesignBeam(window);
                    designer.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripButton>().Single(b => b.Text == "Save").PerformClick();
                    string[] designed = Rows(Find<DataGridView>(designer));
                    // Design > Beam Reinforcement Detailing shows the saved bars, stirrups and the
                    // figures of the design load.
                    TestEnvironment.Menu(window.Main, "Design", "Beam Reinforcement Detailing");
                    BeamDesignerForm detailing = FindAll<BeamDesignerForm>(window.Main).Single(f => f != designer);
                    Assert.Equal(designed, Rows(Find<DataGridView>(detailing)));
                    Assert.Equal(designer.ReinforcementBarNumber, detailing.ReinforcementBarNumber);
                    Assert.Equal(designer.stirrupsNumber, detailing.stirrupsNumber);
                    Assert.True(detailing.ReinforcementBarNumber > 0 && detailing.stirrupsNumber > 0);
                    // The summary weighs the stored bars against the required steel: 4 Ø14 = 616 mm² for
                    // 464 mm² on top and 517 mm² at the bottom. Its crack width (f_s capped at 0.6·fy =
                    // 240 MPa, dc = 50 + 7, A = 2·57·300/4) is 0.0912/6.895·240·(57·8550)^⅓·10⁻³ = 0.25 mm.
                    TestEnvironment.Menu(window.Main, "Design", "Beam Design Summary...");
                    Form summary = TestEnvironment.WaitForForm<BeamDesignProjectSummaryForm>();
                    string[] util = Rows(Find<DataGridView>(summary)).Single().Split('|').Select(c => c.Trim()).ToArray();
                    summary.Close();
                    Assert.Equal(new[] { "75", "84" }, util.Skip(4).Take(2).ToArray());
                    Assert.Equal("0.25", util[10]);
                    return 0;
                });
            }
        }

        [Fact]
        public void ColumnEnvelopeKeepsAStoreyFailedByAnEarlierCombination()
        {
            using (var window = new MainWindowFixture())
            {
                ColumnEnvelopeResult envelope = window.Do(() =>
                {
                    Myglobals.TheFileIsChanged = 0;
                    window.Main.MakeNewFile(0);
                    var api = new AMSAPI(window.Main);
                    TestEnvironment.ConcretePortal(api, 2.5, SupportType.Pinned, "DEAD-E", "Dead", 20000);
                    // Combination 1 is 5000 DEAD (300 MN on a 400 x 400 column, which cannot be
                    // designed); combination 2 is the plain 1.5 DEAD.
                    LoadsStoreAccess.EnsureLoadCombination(1).ScaleFactor[1] = 5000;
                    var plain = LoadsStoreAccess.EnsureLoadCombination(2);
                    plain.Name = "COMB2-E";
                    plain.NumberRow = 1;
                    plain.LoadName[1] = "DEAD-E";
                    plain.ScaleFactor[1] = 1.5;
                    LoadsCombination.Number = 2;
                    window.Main.RunExplorerAction("action:columnGroups");
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                    TestEnvironment.Menu(window.Main, "Design", "Column Designer");
                    ColumnDesignerForm designer = Find<ColumnDesignerForm>(window.Main);
                    return ColumnEnvelopeDesign.DesignAllCombinations(designer, 14, false);
                });
                // The failure of combination 1 stands although combination 2 designs the storey.
                Assert.Equal(2, envelope.CombinationCount);
                Assert.True(envelope.Stories.Single().DesignFailed);
                Assert.Equal(1, envelope.FailedStories);
                Assert.Equal("NG", envelope.Message);
                // The storey's end forces are the governing combination 1's, not the last one's.
                ColumnStorySummaryRow storey = envelope.Stories.Single();
                Assert.Contains(storey.P_kN, new[] { storey.P_Up_kN, storey.P_Dn_kN });
            }
            Myglobals.ColumnsGroupDesigner = 0;
        }

        [Fact]
        public void ColumnDesignerGivesTheHandCheckedSteelAndItsDetailingShowsIt()
        {
            using (var window = AnalysedPortal())
            {
                window.Do(() =>
                {
                    // The load case and combination picked last in another project are not in this one.
                    Myglobals.SelectedLoadPatternR = 9;
                    Myglobals.SelectedLoadCompinationR = 2;
                    // Design > Column Designer opens on the first column; DEAD is chosen and the
                    // Calculate button designs it with the designer's Ø14.
                    TestEnvironment.Menu(window.Main, "Design", "Column Designer");
                    ColumnDesignerForm designer = Find<ColumnDesignerForm>(window.Main);
                    ((RadioButton)designer.Controls.Find("radioButton7", true).Single()).Checked = true;
                    ((Button)designer.Controls.Find("button2", true).Single()).PerformClick();
                    // Each column carries half the beam: 20·6/2 = 60 kN; at the beam soffit (3.5 m
                    // above the pinned base) it has 3.5/4 of the joint moment 60·(1 − 0.394) = 36.3,
                    // i.e. 31.7 kN·m.
                    string[] loads = Rows((DataGridView)designer.Controls.Find("SpansData", true).Single()).Single().Split('|').Select(c => c.Trim()).ToArray();
                    Assert.Equal("-60", loads[3]);
                    Assert.InRange(double.Parse(loads[5], System.Globalization.CultureInfo.InvariantCulture), 31.7 * 0.99, 31.7 * 1.01);
                    // So little load leaves the 1 % minimum, 0.01·400·400 = 1600 mm²: 1600/153.9 = 10.4
                    // Ø14, laid as 12 (4 corners and 2 a face) = 1847 mm², 1.15 %.
                    string[] bars = Rows((DataGridView)designer.Controls.Find("SpansData1", true).Single());
                    Assert.Equal("1 |  | C400x400-P | 0.4 | 0.4 | 12 | 14 | 1847 | 1.15 | 149", bars.Single());

                    // Column Reinforcement Detailing on the picked column shows the stored bars.
                    Frame.SelectedforProp = 1;
                    StructuralModelAnalysisBridge.SetFrameSelected(1, 1);
                    TestEnvironment.Menu(window.Main, "Design", "Column Reinforcement Detailing");
                    ColumnDesignerForm detailing = FindAll<ColumnDesignerForm>(window.Main).Single(f => f != designer);
                    Assert.Equal(bars, Rows((DataGridView)detailing.Controls.Find("SpansData1", true).Single()));
                    return 0;
                });
            }
            // Loading a column switched the designers to the picked column; the next test starts
            // from the column list again.
            Myglobals.ColumnsGroupDesigner = 0;
        }
    }
}
