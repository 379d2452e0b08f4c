/*
 * Each test builds a small model through AMSAPI inside the shared main window's Do, runs the
 * analysis, and checks the results against hand values. The results are read two ways: through the
 * API's result queries, and through the Analyze windows and results table, which work on static
 * globals (Myglobals, Globals and the model stores). Because that state outlives a test, the slab
 * test starts from File > New and puts the table selection back in a finally block. Each lambda
 * returns "ok" only after its asserts pass, and the caller checks that value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Results of Analyze > Run Analysis: the station moments along a loaded beam and the
    /// reactions of a loaded slab.
    /// </summary>
    public class AnalysisResultsTests : IClassFixture<MainWindowFixture>
    {
        /// <summary>
        /// Shared by every test in the class; all model and form work goes through its Do.
        /// </summary>
        readonly MainWindowFixture window;

        public AnalysisResultsTests(MainWindowFixture window)
        {
            this.window = window;
        }

        /// <summary>Shows a result window, picks the case and presses OK.</summary>
        internal static void PressOk(Form owner, Form form, string loadCase)
        {
            // Find searches nested containers and [0] throws if a control is missing. The radio
            // button and case are set before the click, so the accept handler draws that case. The
            // form must have an AcceptButton.
            form.Show(owner);
            ((RadioButton)form.Controls.Find("radioButton7", true)[0]).Checked = true;
            ((ComboBox)form.Controls.Find("comboBox1", true)[0]).SelectedItem = loadCase;
            form.AcceptButton.PerformClick();
        }

        static int Material(AMSAPI api)
        {
            // Both tests ask for the same name and values, so they work with one concrete
            // material.
            return api.EnsureMaterial("C30-R", 30000, 0.2, 25, 400, 500);
        }

        [Fact]
        public void AUniformlyLoadedSimplySupportedBeamHasAParabolicStationMoment()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int sec = api.EnsureFrameSection("R300x500-R", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, Material(api));
                int pat = api.EnsureLoadPattern("LIVE-R", "Live");
                // A 6 m beam along X, pinned at both ends, under 10 per length downwards.
                int a = api.AddJoint(0, 0, 3, 0.01, false), b = api.AddJoint(6, 0, 3, 0.01, false);
                int f = api.AddFrame(a, b, sec);
                api.SetSupport(a, SupportType.Pinned);
                api.SetSupport(b, SupportType.Pinned);
                // A zero rigid zone factor, committed to the model, makes the stations run from 0
                // to 6 m, joint to joint, so the end moments are exactly 0.
                StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                StructuralModelMutationService.CommitFrame(f);
                api.AddFrameUniformLoad(f, pat, 10, ShellLoadDirectionKind.Gravity);
                // A return of 1 is the successful run.
                Assert.Equal(1, window.Main.ApiRunAnalysis());

                IReadOnlyList<FrameForceRange> st;
                Assert.True(api.TryGetFrameForces(f, "LIVE-R", out st));
                // A listing of every station, used as the failure message below.
                string all = string.Join(" ", st.Select(s => s.StationDistance + ":" + s.Max.MomentM3 + "/" + s.Max.ShearV2));
                Assert.True(st.Count >= 3, all);
                // M(x) = w x (L - x) / 2: 0 at the ends, w L^2 / 8 = 45 at midspan.
                Assert.Equal(0.0, st[0].Max.MomentM3, 6);
                Assert.Equal(0.0, st[st.Count - 1].Max.MomentM3, 6);
                foreach (FrameForceRange s in st)
                {
                    double x = s.StationDistance;
                    // Abs makes the check independent of the moment sign convention; for example,
                    // at x = 1 the moment is 10 * 1 * 5 / 2 = 25.
                    Assert.True(Math.Abs(Math.Abs(s.Max.MomentM3) - 10 * x * (6 - x) / 2) < 1e-6, all);
                }
                // First throws unless a station falls at 3 m.
                FrameForceRange mid = st.First(s => Math.Abs(s.StationDistance - 3) < 1e-9);
                Assert.Equal(45.0, Math.Abs(mid.Max.MomentM3), 6);

                // The Analyze result windows draw the case when OK is pressed: the moment 3-3
                // diagram, the support reactions (w L in all) and the deformed shape.
                using (var diagrams = new FramesDiagramChoiceForm()) PressOk(window.Main, diagrams, "LIVE-R");
                // The three windows set DrawDiagram to 1, 2 and 3 in turn, which shows which one
                // drew last.
                Assert.Equal(1, Myglobals.DrawDiagram);
                // The stored diagram values are indexed by frame and by the station's own index.
                Assert.Equal(45.0, Math.Abs(StructuralModelAnalysisBridge.FrameResults.ResultValue3D[f, mid.StationIndex]), 6);
                using (var reactions = new ReactionsForm()) PressOk(window.Main, reactions, "LIVE-R");
                Assert.Equal(2, Myglobals.DrawDiagram);
                // Row 2 is the vertical reaction and joints are 1-based, hence the - 1; the two
                // ends share 10 * 6 = 60.
                Assert.Equal(60.0, Globals.PNodeReactionsD[2, a - 1] + Globals.PNodeReactionsD[2, b - 1], 6);
                using (var deformed = new ShowDeformedShapeForm()) PressOk(window.Main, deformed, "LIVE-R");
                Assert.Equal(3, Myglobals.DrawDiagram);
                Assert.True(Myglobals.DeformationScale > 1, "scale " + Myglobals.DeformationScale);
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void ASlabOnFourColumnsCarriesItsLoadToTheBases()
        {
            string done = window.Do(() =>
            {
                // File > New: no load pattern of an earlier test (a seismic one takes more result
                // slots) shifts the reactions table's columns.
                Myglobals.TheFileIsChanged = 0;
                window.Main.MakeNewFile(0);
                var api = new AMSAPI(window.Main);
                // The reactions table lists joints by story: the base at 0 and the slab at 3 m.
                api.SetStories(0, new[] { new StoryDefinition("S1-R", 3) });
                int mat = Material(api);
                int sec = api.EnsureFrameSection("C400-R", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                // Slab section 1, which AddShell below refers to by its last argument.
                MIBEZO.Classes.StructuralSlab ss = SlabStoreAccess.EnsureSlab(1);
                ss.Name = "S20-R"; ss.MaterialIndex = mat; ss.Thickness = 0.2; ss.SlabThickness = 0.2;
                int pat = api.EnsureLoadPattern("LIVE-R", "Live");
                // A 4 m square slab at 3 m on four columns with fixed bases.
                double[][] xy = { new[] { 0.0, 0 }, new[] { 4.0, 0 }, new[] { 4.0, 4 }, new[] { 0.0, 4 } };
                var bases = new List<int>();
                var tops = new List<int>();
                foreach (double[] p in xy)
                {
                    // Each corner gets a base joint at 0 and a top joint at 3 m, joined by a
                    // column.
                    int b = api.AddJoint(p[0], p[1], 0, 0.01, false), t = api.AddJoint(p[0], p[1], 3, 0.01, false);
                    api.AddFrame(b, t, sec);
                    api.SetSupport(b, SupportType.Fixed);
                    bases.Add(b); tops.Add(t);
                }
                // The top joints are passed in order around the square; a positive number means
                // the shell was created.
                int shell = api.AddShell(tops, ShellKind.Slab, 1);
                Assert.True(shell > 0);
                // 5 kN/m2 downwards over 16 square metres: 80 kN, which the solver carries as
                // 80000 N.
                api.AddShellUniformLoad(shell, pat, 5);
                Assert.Equal(1, window.Main.ApiRunAnalysis());

                double fz = 0, fx = 0, fy = 0;
                foreach (int b in bases)
                {
                    JointResultRange r;
                    Assert.True(api.TryGetJointReaction(b, "LIVE-R", out r), "no reaction at joint " + b);
                    // Components 0, 1 and 2 are Fx, Fy and Fz, summed over the four bases.
                    fx += r.Max[0]; fy += r.Max[1]; fz += r.Max[2];
                }
                // 5 * 16 = 80 kN, reported here in N.
                Assert.Equal(80000.0, fz, 2);
                Assert.Equal(0.0, fx, 6);
                Assert.Equal(0.0, fy, 6);

                // The joint reactions table of the results tables window, in kN.
                double tableFz = 0;
                // The table window reads its selection from these globals. Only slot 1 is selected
                // here, and the old values are restored even if the window throws, so other tests
                // see the old selection.
                int oldN = Myglobals.SelectedTablesN, oldFlag = Myglobals.SelectedTables[1];
                string oldName = Myglobals.SelectedTablesS[1];
                Myglobals.SelectedTablesN = 1;
                Myglobals.SelectedTables[1] = 1;
                Myglobals.SelectedTablesS[1] = "Joint Reactions";
                try
                {
                    using (var tables = new ResultsTablesForm())
                    {
                        tables.Show(window.Main);
                        DataGridView grid = tables.Controls.OfType<DataGridView>().First();
                        // Column 2 holds the case name and column 5 the vertical reaction, parsed
                        // with the invariant culture; the blank new row is skipped.
                        foreach (DataGridViewRow row in grid.Rows)
                            if (!row.IsNewRow && Convert.ToString(row.Cells[2].Value) == "LIVE-R")
                                tableFz += Convert.ToDouble(row.Cells[5].Value, CultureInfo.InvariantCulture);
                        tables.Close();
                    }
                }
                finally
                {
                    Myglobals.SelectedTablesN = oldN;
                    Myglobals.SelectedTables[1] = oldFlag;
                    Myglobals.SelectedTablesS[1] = oldName;
                }
                // The same 80 as the API total, but in kN.
                Assert.Equal(80.0, tableFz, 2);

                // Shell forces of the case, as the shell forces window recovers them: the slab
                // bends both ways alike.
                int caseIndex = Enumerable.Range(1, LoadsCase.Number).First(i => LoadsStoreAccess.EnsureLoadCase(i).Name == "LIVE-R");
                Myglobals.PatternOrCompinationS = 1;
                Myglobals.SelectedLoadPatternS = caseIndex - 1;
                // The recovery must produce a positive result before the ranges can be read.
                Assert.True(AnalysisModel.CalculateShellForces(1, 0) > 0, "no shell forces");
                double m11Min, m11Max, m22Min, m22Max;
                Assert.True(MIBEZO.Analysis.ShellForceRecovery.TryGetRange(MIBEZO.Analysis.ShellForceRecovery.CompM11, false, out m11Min, out m11Max));
                Assert.True(MIBEZO.Analysis.ShellForceRecovery.TryGetRange(MIBEZO.Analysis.ShellForceRecovery.CompM22, false, out m22Min, out m22Max));
                Assert.True(Math.Max(Math.Abs(m11Min), Math.Abs(m11Max)) > 1, "M11 " + m11Min + " " + m11Max);
                // The square slab is symmetric under a swap of x and y, so both bending directions
                // reach the same extremes to three decimals.
                Assert.Equal(m11Max, m22Max, 3);
                Assert.Equal(m11Min, m22Min, 3);
                using (var shellForces = new ShellForcesForm())
                {
                    // The window only needs to open and close without throwing.
                    shellForces.Show(window.Main);
                    shellForces.Close();
                }
                return "ok";
            });
            Assert.Equal("ok", done);
        }
    }
}
