using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Pushover results of Analyze > Run Analysis shown step by step: the pushover forces window
    /// and the diagram arrows of the main window.
    /// </summary>
    public class PushoverTests : IClassFixture<MainWindowFixture>
    {
        readonly MainWindowFixture window;

        public PushoverTests(MainWindowFixture window)
        {
            this.window = window;
        }

        static string StepBox(Form form)
        {
            return form.Controls.Find("textBox2", true)[0].Text;
        }

        [Fact]
        public void APushoverGravityRowTakesTheJointLoadsOfItsNamedPattern()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int mat = api.EnsureMaterial("C30-P", 30000, 0.2, 25, 400, 500);
                int sec = api.EnsureFrameSection("R300x500-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
                int pat = api.EnsureLoadPattern("PUSH-P", "Other");
                int grav = api.EnsureLoadPattern("GRAV-P", "Dead");
                // The same 6 m by 3 m portal, pushed by 100 N at its left top joint; the gravity
                // pattern, listed second, loads both top joints downwards only.
                int a = api.AddJoint(0, 0, 0, 0.01, false), b = api.AddJoint(6, 0, 0, 0.01, false);
                int c = api.AddJoint(0, 0, 3, 0.01, false), d = api.AddJoint(6, 0, 3, 0.01, false);
                api.SetSupport(a, SupportType.Fixed);
                api.SetSupport(b, SupportType.Fixed);
                foreach (int f in new[] { api.AddFrame(a, c, sec), api.AddFrame(b, d, sec), api.AddFrame(c, d, sec) })
                {
                    StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                    StructuralModelMutationService.CommitFrame(f);
                }
                api.SetJointForces(c, pat, 100, 0, 0, 0, 0, 0);
                api.SetJointForces(c, grav, 0, 0, -1000, 0, 0, 0);
                api.SetJointForces(d, grav, 0, 0, -1000, 0, 0, 0);
                TestEnvironment.PushOverOptions(window.Main, "PUSH-P", c, 5, 5, 1);
                // One gravity row of the pushover case, named after its pattern.
                PushOver.NumberRow = 1;
                PushOver.LoadName[1] = "GRAV-P";
                PushOver.ScaleFactor[1] = 1;
                try
                {
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                }
                finally
                {
                    PushOver.Do = 0;
                    PushOver.MpAccuracy = 0;
                    PushOver.NumberRow = 0;
                }
                // The gravity row adds no sideways load, so the first point is the push of 100 N.
                Assert.Equal(100, Globals.BaseShearPush[0], 6);
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void APushedPortalFrameShowsItsStepsInThePushoverWindowsAndFollowsTheArrows()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int mat = api.EnsureMaterial("C30-P", 30000, 0.2, 25, 400, 500);
                int sec = api.EnsureFrameSection("R300x500-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
                int pat = api.EnsureLoadPattern("PUSH-P", "Other");
                // A 6 m by 3 m portal with fixed bases, pushed sideways at its left top joint,
                // with Auto M3 hinges at both ends of every member.
                int a = api.AddJoint(0, 0, 0, 0.01, false), b = api.AddJoint(6, 0, 0, 0.01, false);
                int c = api.AddJoint(0, 0, 3, 0.01, false), d = api.AddJoint(6, 0, 3, 0.01, false);
                api.SetSupport(a, SupportType.Fixed);
                api.SetSupport(b, SupportType.Fixed);
                var frames = new[] { api.AddFrame(a, c, sec), api.AddFrame(b, d, sec), api.AddFrame(c, d, sec) };
                foreach (int f in frames)
                {
                    StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                    StructuralModelAnalysisBridge.SetFrameHinges(f, new List<MIBEZO.Classes.StructuralFrameHingeAssignment>
                    {
                        new MIBEZO.Classes.StructuralFrameHingeAssignment { RelativeDistance = 0, Dof = 1, PropertyName = "Auto M3" },
                        new MIBEZO.Classes.StructuralFrameHingeAssignment { RelativeDistance = 1, Dof = 1, PropertyName = "Auto M3" },
                    });
                    StructuralModelMutationService.CommitFrame(f);
                }
                api.SetJointForces(c, pat, 100, 0, 0, 0, 0, 0);
                // The pushover case through Define > PushOver Options: the pattern pushed until
                // the top joint moves 180 mm along X; an Mp accuracy of 100 % lets a yielded end
                // keep its plastic moment. OK stores the pattern by its 0-based position.
                TestEnvironment.PushOverOptions(window.Main, "PUSH-P", c, 180, 80, 4);
                Assert.Equal(1, PushOver.Do);
                Assert.Equal(pat - 1, PushOver.LoadPattern);
                // Cancel leaves the settings as OK stored them.
                TestEnvironment.MenuDialog<PushOverOptionsPropertyModel>(window.Main, o => { o.Run = false; o.MaxDisplacement = 5; }, false, "Define", "PushOver Options...");
                Assert.Equal(1, PushOver.Do);
                Assert.Equal(180, PushOver.MaxDisplacement);
                try
                {
                    Assert.Equal(1, window.Main.ApiRunAnalysis());
                }
                finally
                {
                    PushOver.Do = 0;
                    PushOver.MpAccuracy = 0;
                }
                int steps = PushOver.Steps;
                Assert.True(steps >= 2, "pushover steps " + steps);

                // The section's material is not concrete, so its hinges take the full plastic
                // moment of the rectangle: Mp = 250 MPa * 0.3 * 0.5^2 / 4 = 4.6875e6 N m. The sway
                // mechanism of the fixed portal holds V = 4 Mp / h = 6.25e6 N. The first point is
                // the elastic push of 100 N; the curve bends over below that capacity.
                double vMech = 4 * 4.6875e6 / 3;
                double k0 = Globals.BaseShearPush[0] / Globals.DispalcementPush[0];
                Assert.Equal(100, Globals.BaseShearPush[0], 6);
                double vLast = Globals.BaseShearPush[steps - 1], dLast = Globals.DispalcementPush[steps - 1];
                Assert.True(Math.Abs(dLast - 180) < 1, "final displacement " + dLast);
                Assert.True(vLast > 0.8 * vMech && Globals.BaseShearPush.Take(steps).Max() < 1.02 * vMech,
                    "base shear " + vLast + " against the mechanism's " + vMech);
                Assert.True(vLast < 0.8 * k0 * dLast, "the curve stayed linear: " + vLast + " at " + dLast + " mm");
                Assert.True(Globals.PushHingeLevelI.Any(l => l > 0), "no hinge yielded");

                // OK on the forces window shows the step typed in textBox2 (0-based): the moment
                // 3-3 buffers hold that step's saved values.
                int step = steps - 1;
                using (var forces = new PushOverForcesForm())
                {
                    forces.Show(window.Main);
                    forces.Controls.Find("textBox2", true)[0].Text = step.ToString();
                    forces.AcceptButton.PerformClick();
                }
                Assert.Equal(1, Myglobals.ItIsPushOverResaults);
                Assert.Equal(1, Myglobals.DrawDiagram);
                Assert.Equal(step, Myglobals.SelectedLoadPatternPush);
                FrameAnalysisResultsCache fr = StructuralModelAnalysisBridge.FrameResults;
                int column = frames[0];
                double peak = 0;
                for (int s = 0; s <= StructuralModelAnalysisBridge.GetFrameAnalisesSecNumbers(column); s++)
                {
                    Assert.Equal(fr.ResultValue3[column, step, s], fr.ResultValue3D[column, s]);
                    peak = Math.Max(peak, Math.Abs(fr.ResultValue3D[column, s]));
                }
                Assert.True(peak > 0, "no moment in the pushed column at step " + step);

                // With the window open, the arrows page the steps and wrap at both ends; its
                // textBox2 follows.
                using (var forces = new PushOverForcesForm())
                {
                    forces.Show(window.Main);
                    Assert.Equal(step.ToString(), StepBox(forces));
                    window.Main.button22.PerformClick();
                    Assert.Equal("0", StepBox(forces));
                    Assert.Equal(0, Myglobals.SelectedLoadPatternPush);
                    Assert.Equal(fr.ResultValue3[column, 0, 0], fr.ResultValue3D[column, 0]);
                    window.Main.button21.PerformClick();
                    Assert.Equal(step.ToString(), StepBox(forces));
                    forces.Close();
                }

                // The deformed-shape window shows the displacements of its step.
                using (var deformed = new PushOverDeformedShapeForm())
                {
                    deformed.Show(window.Main);
                    deformed.Controls.Find("textBox2", true)[0].Text = "1";
                    deformed.AcceptButton.PerformClick();
                }
                Assert.Equal(3, Myglobals.DrawDiagram);
                Assert.Equal(1, Myglobals.SelectedLoadPatternDPush);
                Assert.Equal(Globals.UDispAllPattern[0, 1, c - 1], Globals.UDispAll[0, c - 1]);
                Assert.True(Globals.UDispAll[0, c - 1] != 0, "the pushed joint did not move at step 1");
                return "ok";
            });
            Assert.Equal("ok", done);
        }
    }
}
