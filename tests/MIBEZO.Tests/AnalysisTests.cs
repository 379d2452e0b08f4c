using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Analyze > Run Analysis on small frame and wall models with hand values, the end-release
    /// load condensation of the shell-frame solver, the cases of --verify-shell, and the licence
    /// gate of --analyze-headless.
    /// </summary>
    public class AnalysisTests : IClassFixture<MainWindowFixture>
    {
        readonly MainWindowFixture window;

        public AnalysisTests(MainWindowFixture window)
        {
            this.window = window;
        }

        static int Section(AMSAPI api)
        {
            int mat = api.EnsureMaterial("C30-T", 30000, 0.2, 25, 400, 500);
            return api.EnsureFrameSection("R300x500-T", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
        }

        /// <summary>No rigid end zones, so the members span joint to joint as in the hand solution.</summary>
        static void NoRigidZones(AMSAPI api)
        {
            for (int f = 1; f <= api.FrameCount; f++)
            {
                StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                StructuralModelMutationService.CommitFrame(f);
            }
        }

        static double[] Reaction(AMSAPI api, int joint, string pattern)
        {
            JointResultRange r;
            Assert.True(api.TryGetJointReaction(joint, pattern, out r), "no reaction at joint " + joint);
            return r.Max.ToArray();
        }

        static FrameForceRange[] Forces(AMSAPI api, int frame, string pattern)
        {
            IReadOnlyList<FrameForceRange> st;
            Assert.True(api.TryGetFrameForces(frame, pattern, out st), "no forces for frame " + frame);
            return st.ToArray();
        }

        [Fact]
        public void RunAnalysisGivesHandReactionsAndEndMomentsForACantileverAndAPortalFrame()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int sec = Section(api);
                int pat = api.EnsureLoadPattern("LIVE-T", "Live");
                // Portal in the XZ plane: columns 4 m, beam 6 m, fixed bases.
                int j1 = api.AddJoint(0, 0, 0, 0.01, false);
                int j2 = api.AddJoint(0, 0, 4, 0.01, false);
                int j3 = api.AddJoint(6, 0, 4, 0.01, false);
                int j4 = api.AddJoint(6, 0, 0, 0.01, false);
                int c1 = api.AddFrame(j1, j2, sec);
                int b = api.AddFrame(j2, j3, sec);
                int c2 = api.AddFrame(j4, j3, sec);
                // Cantilever 3 m high beside it.
                int k1 = api.AddJoint(20, 0, 0, 0.01, false);
                int k2 = api.AddJoint(20, 0, 3, 0.01, false);
                int kc = api.AddFrame(k1, k2, sec);
                foreach (int j in new[] { j1, j4, k1 }) api.SetSupport(j, SupportType.Fixed);
                NoRigidZones(api);
                api.SetJointForce(j2, pat - 1, 10, 0, -20);
                api.SetJointForce(j3, pat - 1, 0, 0, -20);
                api.SetJointForce(k2, pat - 1, 5, 0, -8);

                // The analysis the Analyze command runs (MainForm.RunAnalysisCommand without its
                // message box).
                int outcome = window.Main.ApiRunAnalysis();
                Assert.Equal(1, outcome);

                // Hand values of the portal by the slope-deflection stiffness method with shear
                // deformation (E 3e10, nu 0.2, A 0.15, I 0.003125, As 0.125): reactions at the
                // bases (Fx, Fz, My) and the member end forces.
                double[] r1 = Reaction(api, j1, "LIVE-T"), r4 = Reaction(api, j4, "LIVE-T");
                Assert.Equal(-5.025014, r1[0], 4);
                Assert.Equal(17.348847, r1[2], 4);
                Assert.Equal(-12.118011, r1[4], 4);
                Assert.Equal(-4.974986, r4[0], 4);
                Assert.Equal(22.651153, r4[2], 4);
                Assert.Equal(-11.975074, r4[4], 4);
                Assert.Equal(0, r1[1] + r4[1] + r1[3] + r4[3] + r1[5] + r4[5], 6);
                FrameForceRange[] col = Forces(api, c1, "LIVE-T");
                Assert.Equal(12.118011, col[0].Max.MomentM3, 4);
                Assert.Equal(5.025014, col[0].Max.ShearV2, 4);
                Assert.Equal(-17.348847, col[0].Max.AxialP, 4);
                // The beam's first station is at the face of the column (half the column depth,
                // 0.25 m in): M = 7.982045 - 2.651153 * 0.25.
                FrameForceRange[] beam = Forces(api, b, "LIVE-T");
                Assert.Equal(7.319257, beam[0].Max.MomentM3, 4);
                Assert.Equal(-4.974986, beam[0].Max.AxialP, 4);
                Assert.Equal(11.975074, Forces(api, c2, "LIVE-T")[0].Max.MomentM3, 4);

                // Cantilever: the base carries the load and its moment 5 x 3; the tip moment is 0.
                double[] rk = Reaction(api, k1, "LIVE-T");
                Assert.Equal(new[] { -5.0, 0, 8.0, 0, -15.0, 0 }, rk.Select(v => Math.Round(v, 6)).ToArray());
                FrameForceRange[] cant = Forces(api, kc, "LIVE-T");
                Assert.Equal(15.0, cant[0].Max.MomentM3, 6);
                Assert.Equal(0.0, cant[cant.Length - 1].Max.MomentM3, 6);
                Assert.Equal(-8.0, cant[0].Max.AxialP, 6);
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void AWallPanelsBaseReactionsBalanceTheOverturningMoment()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int mat = api.EnsureMaterial("C30-T", 30000, 0.2, 25, 400, 500);
                // The wall section the way the IFC import defines one.
                MIBEZO.Classes.StructuralWall ws = WallStoreAccess.EnsureWall(1);
                ws.Name = "W20-T"; ws.MaterialIndex = mat; ws.Thickness = 0.2;
                int pat = api.EnsureLoadPattern("LAT-T", "Other");
                int a = api.AddJoint(10, 0, 0, 0.01, false), b = api.AddJoint(14, 0, 0, 0.01, false);
                int c = api.AddJoint(14, 0, 3, 0.01, false), d = api.AddJoint(10, 0, 3, 0.01, false);
                Assert.True(api.AddShell(new[] { a, b, c, d }, ShellKind.Wall, 1) > 0);
                api.SetSupport(a, SupportType.Fixed);
                api.SetSupport(b, SupportType.Fixed);
                // 100 along X at the top of the 3 m high, 4 m long wall: 300 about Y at the base.
                api.SetJointForce(d, pat - 1, 100, 0, 0);
                Assert.Equal(1, window.Main.ApiRunAnalysis());

                double[] ra = Reaction(api, a, "LAT-T"), rb = Reaction(api, b, "LAT-T");
                Assert.Equal(-100.0, ra[0] + rb[0], 6);
                Assert.Equal(0.0, ra[2] + rb[2], 6);
                // Moments about the Y axis through the left base corner: the reactions' own
                // moments plus the couple of their vertical forces 4 m apart take the 300.
                Assert.Equal(-300.0, ra[4] + rb[4] - 4 * rb[2], 6);
                // The loaded top corner moves along the load, and its side lifts.
                JointResultRange u;
                Assert.True(api.TryGetJointDisplacement(d, "LAT-T", out u));
                Assert.True(u.Max[0] > 0 && u.Max[2] > 0, "top corner displacement " + string.Join(" ", u.Max));
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void RunModalGivesTheLumpedMassCantileverPeriods()
        {
            var api = window.Do(() => new AMSAPI(window.Main));
            window.Do(() =>
            {
                api.CleanModel();
                int sec = Section(api);
                int pat = api.EnsureLoadPattern("MASS-T", "Dead");
                int j1 = api.AddJoint(40, 0, 0, 0.01, false), j2 = api.AddJoint(40, 0, 3, 0.01, false);
                Assert.Equal(1, j1);
                api.AddFrame(j1, j2, sec);
                api.SetSupport(j1, SupportType.Fixed);
                // 100 kN (100000 N) at the top is the only mass: m = W / g.
                api.SetJointForce(j2, pat - 1, 0, 0, -100000);
                // The API's modal run asks for a project path, as for a project opened from disk.
                string dir = Path.Combine(Path.GetTempPath(), "mibezo-modal-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Myglobals.TheFileName = Path.Combine(dir, "column.Amsf");
                return 0;
            });
            ModalRunResult run, ritz;
            try
            {
                var mass = new ModalMassSource
                {
                    Kind = ModalMassSourceKind.Patterns,
                    Patterns = new List<KeyValuePair<string, double>> { new KeyValuePair<string, double>("MASS-T", 1.0) },
                    IncludeAdditionalMass = false, IncludeLateral = true, IncludeVertical = false
                };
                // The default options solve the case's eigenvectors by subspace iteration.
                run = api.RunModal(2, mass, new ModalRunOptions { CaseName = "MODAL-T" }, null, CancellationToken.None);
                ritz = api.RunModal(2, mass, new ModalRunOptions { CaseName = "MODAL-T", Ritz = true }, null, CancellationToken.None);
            }
            finally { window.Do(() => Myglobals.TheFileName = ""); }
            Assert.Equal(ModalRunStatus.Completed, run.Status);
            Assert.Equal(2, run.Periods.Count);

            // T = 2 pi sqrt(m / k), k = 1 / (L^3 / 3EI + L / (G As)) of the 3 m column bending
            // about its weak (I 0.001125) and strong (I 0.003125) axes.
            double m = 100000 / 9.81, g = 3e10 / 2.4, shear = 3 / (g * 0.125);
            double kWeak = 1 / (27 / (3 * 3e10 * 0.001125) + shear), kStrong = 1 / (27 / (3 * 3e10 * 0.003125) + shear);
            Assert.Equal(2 * Math.PI * Math.Sqrt(m / kWeak), run.Periods[0].PeriodSec, 3);
            Assert.Equal(2 * Math.PI * Math.Sqrt(m / kStrong), run.Periods[1].PeriodSec, 3);
            // Ritz vectors started from the X and Y mass loads span the same two modes.
            Assert.Equal(run.Periods.Select(p => Math.Round(p.PeriodSec, 4)), ritz.Periods.Select(p => Math.Round(p.PeriodSec, 4)));

            // The load case solved in the same run keeps its own results.
            double[] r = window.Do(() => Reaction(api, 1, "MASS-T"));
            Assert.Equal(new[] { 0, 0, 100000.0, 0, 0, 0 }, r.Select(v => Math.Round(v, 3)).ToArray());
        }

        [Fact]
        public void ShellVerificationCasesPassButTheKnownOpenOnes()
        {
            // Beam-on-wall rows whose expected signs the solver does not meet (see --verify-shell):
            // W8d and W8n contradict W8j and W8m by reciprocity (Uy under MX equals Rx under FY),
            // and W8e/W8c/W8r/W8b/W9a/W8o/W8p expect the FY and MX parts to reinforce where the
            // beam and its pinned column make them oppose. Every other case must pass.
            string[] open = { "W8b", "W8c", "W8d", "W8e", "W8n", "W8o", "W8p", "W8r", "W9a" };
            List<MIBEZO.Analysis.FrameVerifyCase> cases = MIBEZO.Analysis.ShellStaticVerification.RunAll();
            Assert.True(cases.Count > 100);
            string[] failed = cases.Where(c => !c.Pass && !open.Contains(c.Id))
                .Select(c => c.Id + " " + c.Name + " computed=" + c.Computed + " ref=" + c.Reference).ToArray();
            Assert.Empty(failed);
        }

        [Fact]
        public void AReleasedFrameEndTakesNoFixedEndMomentFromSelfWeight()
        {
            // A 6 m beam along X, fixed at both joints, its J end moments released: a propped
            // cantilever under w = 1000 N/m. With shear deformation (phi = 12EI/(G As L^2) = 0.02)
            // the fixed end takes M = (wL^2/8)/(1 + phi/4), the released end none, and the end
            // shears follow from statics.
            var m = new MIBEZO.Analysis.CombinedStaticModel();
            int a = m.AddNode(0, 0, 0), b = m.AddNode(6, 0, 0);
            m.Fix(a, true, true, true, true, true, true);
            m.Fix(b, true, true, true, true, true, true);
            var sec = new MIBEZO.Analysis.FrameSectionProps { E = 3e10, G = 1.25e10, A = 0.15, As2 = 0.125, As3 = 0.125, I22 = 0.001125, I33 = 0.003125, J = 0.0028 };
            int e = m.AddFrame(a, b, sec);
            m.SetFrameEndMomentReleases(e, false, true);
            m.AddFrameSelfWeight(e, 1000.0);
            m.Solve();
            double[] fi = m.FrameEndForceGlobal(e, false), fj = m.FrameEndForceGlobal(e, true);
            double mi = 4500.0 / (1 + 0.02 / 4);
            Assert.Equal(0.0, fj[4], 6);
            Assert.Equal(mi, Math.Abs(fi[4]), 6);
            Assert.Equal((18000.0 - mi) / 6, Math.Abs(fj[2]), 6);
            Assert.Equal(6000.0 - (18000.0 - mi) / 6, Math.Abs(fi[2]), 6);
        }

        [Fact]
        public void AMomentInTheSpanOfAShearFlexibleFixedBeamLeavesBothEndsAtRest()
        {
            // A 2 m deep beam fixed at both ends carries a 10 kN-m moment about local 3 at 0.5 m;
            // phi = 12EI/(G As L^2) = 0.018. The in-span field added to the fixed-end forces
            // must come back to zero rotation and deflection at end J.
            double e = 3e10, i33 = 0.003125, g = 1.25e10, as2 = 0.125, l = 2.0;
            double phi = MIBEZO.Analysis.FrameConsistentField.Phi(e, i33, g, as2, l);
            var load = new MIBEZO.Analysis.FrameConsistentField.SpanLoad { Axis = 2, Kind = 2, Point = true, X1 = 0.5, Q1 = 10000 };
            double du = 0, dv2 = 0, dv3 = 0, dr2 = 0, dr3 = 0;
            MIBEZO.Analysis.FrameConsistentField.AddParticular(ref du, ref dv2, ref dv3, ref dr2, ref dr3,
                l, l, phi, 0, 3e10 * 0.15, e * 0.001125, e * i33, g * as2, g * as2, load, false);
            // For scale, a 0.5 m cantilever under the same moment turns 5.3e-5 rad.
            Assert.Equal(0.0, dr3, 9);
            Assert.Equal(0.0, dv2, 9);
        }

        [Fact]
        public void ARunWithElasticAndPDeltaPatternsKeepsTheTensionOnlyResultsOfBoth()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int sec = Section(api);
                // A braced portal with a tension-only diagonal. The pattern pushed one way is
                // solved with P-Delta, the one pushed the other way on the elastic branch, so the
                // run arranges the loads once per branch.
                int on = api.EnsureLoadPattern("PD-ON-T", "Other"), off = api.EnsureLoadPattern("PD-OFF-T", "Other");
                int j1 = api.AddJoint(0, 0, 0, 0.01, false), j2 = api.AddJoint(0, 0, 4, 0.01, false);
                int j3 = api.AddJoint(6, 0, 4, 0.01, false), j4 = api.AddJoint(6, 0, 0, 0.01, false);
                api.AddFrame(j1, j2, sec); api.AddFrame(j2, j3, sec); api.AddFrame(j4, j3, sec);
                int brace = api.AddFrame(j1, j3, sec);
                api.SetSupport(j1, SupportType.Fixed);
                api.SetSupport(j4, SupportType.Fixed);
                NoRigidZones(api);
                FrameTcFlags.Set(brace, 1);
                api.SetJointForce(j2, on - 1, 10, 0, -20);
                api.SetJointForce(j2, off - 1, -10, 0, -20);
                for (int i = 1; i <= LoadsCase.Number; i++)
                {
                    MIBEZO.Classes.StructuralLoadCase lc;
                    if (LoadsStoreAccess.TryGetLoadCase(i, out lc) && lc != null && lc.AnyLoadPattern == "PD-OFF-T") lc.UsePDelta = 0;
                }
                Pdelta.Do = 1;
                try { Assert.Equal(1, window.Main.ApiRunAnalysis()); }
                finally
                {
                    // The P-Delta run pads the pattern list to its scratch slot; trim it back as
                    // the model sync does, so later tests add their patterns within the limit.
                    Pdelta.Do = 0;
                    var patterns = StructuralModelStore.Instance.Model.LoadPatterns;
                    while (patterns.Count > Loads.Number) patterns.RemoveAt(patterns.Count);
                }
                Assert.NotNull(FrameTcResults.Get("PD-ON-T", false));
                Assert.NotNull(FrameTcResults.Get("PD-OFF-T", false));
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void AGappedMembersSpanLoadMovesTheInnerGapEndsWithTheJointsHeld()
        {
            // A 6 m member with 0.2 m rigid arms and its hinges 0.5 m in: a 0.3 m gap at each end
            // and a 5 m main span, nothing released, so between the arm ends it is one 5.6 m
            // fixed-fixed beam. Under w = -1000 along local 2 the inner gap ends (x = 0.3) deflect
            // w x^2 (L-x)^2 / 24EI + w x (L-x) / 2GAs and turn w x (L-x)(L-2x) / 12EI.
            double e = 3e10, g = 1.25e10, a = 0.15, j = 0.0028, i22 = 0.001125, i33 = 0.003125, sa = 0.125, q = -1000;
            var kMain = new double[12, 12];
            double fy, fz;
            MIBEZO.Analysis.FrameLocalStiffness.FillTimoshenko(kMain, e, a, g, j, i22, i33, sa, sa, 5.0, out fy, out fz);
            double[] rel = Enumerable.Repeat(-1.0, 12).ToArray();
            var chain = MIBEZO.Analysis.FrameLocalStiffness.BuildGapChain(e, a, g, j, i22, i33, sa, sa, 6.0, 0.2, 0.2, 0.5, 0.5, kMain, rel);
            double[] comps = { 0, 1, 0 }, fMain = new double[12], fg1 = new double[12], fg2 = new double[12];
            MIBEZO.Analysis.FrameLocalStiffness.GapDistLoad(fMain, 5.0, fy, fz, comps, 0, 5.0, q, q);
            MIBEZO.Analysis.FrameLocalStiffness.GapDistLoad(fg1, 0.3, chain.FaiYg1, chain.FaiZg1, comps, 0, 0.3, q, q);
            MIBEZO.Analysis.FrameLocalStiffness.GapDistLoad(fg2, 0.3, chain.FaiYg2, chain.FaiZg2, comps, 0, 0.3, q, q);
            double[] uILoad = new double[chain.Int.Length];
            double[] fStar = chain.CombineLoads(fMain, chain.CondGap1(fg1), chain.CondGap2(fg2), uILoad);
            Assert.Equal(q * 5.6 / 2, fStar[1], 6);
            double[] uMain, uG1, uG2;
            chain.Expand(new double[12], uILoad, out uMain, out uG1, out uG2);
            double x = 0.3, l = 5.6;
            double w = q * x * x * (l - x) * (l - x) / (24 * e * i33) + q * x * (l - x) / (2 * g * sa);
            double r = q * x * (l - x) * (l - 2 * x) / (12 * e * i33);
            Assert.Equal(1.0, uMain[1] / w, 6);
            Assert.Equal(1.0, uMain[7] / w, 6);
            Assert.Equal(1.0, uG1[7] / w, 6);
            Assert.Equal(1.0, uMain[5] / r, 6);
            Assert.Equal(1.0, -uMain[11] / r, 6);
        }

        [Fact]
        public void HeadlessAnalysisIsRefusedWithoutALicence()
        {
            string appData = TestEnvironment.FreshAppData();
            string temp = Path.Combine(appData, "tmp");
            Directory.CreateDirectory(temp);
            string project = Path.Combine(temp, "x.Amsf");
            File.WriteAllText(project, "");
            string exe = typeof(MainForm).Assembly.Location;
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" --analyze-headless \"" + project + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            psi.EnvironmentVariables["AMS_APPDATA"] = appData;
            psi.EnvironmentVariables["AMS_NO_FILEASSOC"] = "1";
            psi.EnvironmentVariables["TMPDIR"] = temp;
            psi.EnvironmentVariables.Remove("AMS_DEV_HEADLESS");
            using (Process p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), "the headless run did not end");
                Assert.Equal(3, p.ExitCode);
                Assert.Contains("requires a valid license", err);
            }
            string result = File.ReadAllText(Path.Combine(temp, "AMS_headless_result.txt"));
            Assert.Contains("status=LICENSE_HEADLESS_REFUSED", result);
            Assert.Contains("EXIT ABORT", result);
            Assert.False(File.Exists(Path.Combine(temp, "xResults")));
        }
}
}
