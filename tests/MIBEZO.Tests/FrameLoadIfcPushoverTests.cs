using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// Assign > Frame Loads adding loads to every selected frame, an exported IFC with walls read
    /// back, and the pushover hinges of a concrete section taking its fibre moment.
    /// </summary>
    public class FrameLoadIfcPushoverTests : IClassFixture<MainWindowFixture>
    {
        readonly MainWindowFixture window;

        public FrameLoadIfcPushoverTests(MainWindowFixture window)
        {
            this.window = window;
        }

        internal static int Section(AMSAPI api)
        {
            int mat = api.EnsureMaterial("C30-F", 30000, 0.2, 25, 400, 500);
            return api.EnsureFrameSection("R300x500-F", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
        }

        [Fact]
        public void FrameLoadsAddedToTwoSelectedFramesGiveTheHandReactions()
        {
            string done = window.Do(() =>
            {
                var api = new AMSAPI(window.Main);
                api.CleanModel();
                int sec = Section(api);
                int pat = api.EnsureLoadPattern("LIVE-F", "Live");
                // Two 4 m cantilevers along X, fixed at their left ends.
                int a = api.AddJoint(0, 0, 3, 0.01, false), b = api.AddJoint(4, 0, 3, 0.01, false);
                int c = api.AddJoint(0, 10, 3, 0.01, false), d = api.AddJoint(4, 10, 3, 0.01, false);
                api.AddFrame(a, b, sec);
                api.AddFrame(c, d, sec);
                api.SetSupport(a, SupportType.Fixed);
                api.SetSupport(c, SupportType.Fixed);
                for (int f = 1; f <= api.FrameCount; f++)
                {
                    StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                    StructuralModelMutationService.CommitFrame(f);
                }
                TestEnvironment.Menu(window.Main, "Select", "Select All");
                // 10 kN/m over the length and 5 kN at 2 m, downwards (the default), in the pattern,
                // typed in the shown units.
                TestEnvironment.MenuDialog<FrameLoadsPropertyModel>(window.Main, m =>
                {
                    m.NewDistributed.Pattern = "LIVE-F";
                    m.NewDistributed.Uniform = DisplayUnits.FromNewton(DisplayQty.ForcePerLength, 10000);
                    m.NewPoint.Pattern = "LIVE-F";
                    m.NewPoint.Value1 = DisplayUnits.FromNewton(DisplayQty.Force, 5000);
                    m.NewPoint.Distance1 = DisplayUnits.LengthScreen(2);
                }, true, "Assign", "Frame", "Frame Loads...");
                Assert.Equal(1, window.Main.ApiRunAnalysis());

                // Each base carries w L + P = 40 + 5 kN and w L^2 / 2 + P a = 80 + 10 kN m (in N).
                foreach (int j in new[] { a, c })
                {
                    JointResultRange r;
                    Assert.True(api.TryGetJointReaction(j, "LIVE-F", out r), "no reaction at joint " + j);
                    Assert.Equal(45000, r.Max[2], 3);
                    Assert.Equal(90000, Math.Abs(r.Max[4]), 3);
                    Assert.Equal(0, r.Max[0], 6);
                }
                return "ok";
            });
            Assert.Equal("ok", done);
        }

        [Fact]
        public void APushedConcretePortalFormsItsHingesAtTheFibreMoment()
        {
            string done = window.Do(() =>
            {
                // A new project has no materials: the reinforcing steel comes first, so the
                // section's default bars take it, then the concrete.
                Myglobals.TheFileIsChanged = 0;
                window.Main.MakeNewFile(0);
                var api = new AMSAPI(window.Main);
                int rebar = api.EnsureMaterial("S420-F", 200000, 0.3, 78.5, 420, 550);
                MIBEZO.Classes.StructuralMaterial s = MaterialStoreAccess.EnsureMaterial(rebar);
                s.StrainAtHardining = 0.01; s.StrainAtMaximumStress = 0.09;
                int mat = api.EnsureMaterial("C30-F", 30000, 0.2, 25, 0, 0);
                MIBEZO.Classes.StructuralMaterial c = MaterialStoreAccess.EnsureMaterial(mat);
                c.MType = 1; c.fc = 30; c.StrainAtFC = 0.002; c.StrainUltimateC = 0.0035;
                int sec = api.EnsureFrameSection("R300x500-F", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
                int pat = api.EnsureLoadPattern("PUSH-F", "Other");
                // A 6 m by 3 m portal with fixed bases, pushed sideways at its left top joint.
                int a = api.AddJoint(0, 0, 0, 0.01, false), b = api.AddJoint(6, 0, 0, 0.01, false);
                int j = api.AddJoint(0, 0, 3, 0.01, false), d = api.AddJoint(6, 0, 3, 0.01, false);
                api.SetSupport(a, SupportType.Fixed);
                api.SetSupport(b, SupportType.Fixed);
                foreach (int f in new[] { api.AddFrame(a, j, sec), api.AddFrame(b, d, sec), api.AddFrame(j, d, sec) })
                {
                    StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                    StructuralModelAnalysisBridge.SetFrameHinges(f, new List<MIBEZO.Classes.StructuralFrameHingeAssignment>
                    {
                        new MIBEZO.Classes.StructuralFrameHingeAssignment { RelativeDistance = 0, Dof = 1, PropertyName = "Auto M3" },
                        new MIBEZO.Classes.StructuralFrameHingeAssignment { RelativeDistance = 1, Dof = 1, PropertyName = "Auto M3" },
                    });
                    StructuralModelMutationService.CommitFrame(f);
                }
                api.SetJointForces(j, pat, 100, 0, 0, 0, 0, 0);
                TestEnvironment.PushOverOptions(window.Main, "PUSH-F", j, 30, 80, 4);
                try { Assert.Equal(1, window.Main.ApiRunAnalysis()); }
                finally { PushOver.Do = 0; PushOver.MpAccuracy = 0; }

                // The fibre moment of the section (N mm to N m), near 3 bars of 20 at 420 MPa on a
                // lever arm of about 0.4 m: 942 * 420 * 0.4 = 1.58e5 N m.
                double mp = SectionStoreAccess.EnsureSection(sec).Fibers.MomP / 1000;
                Assert.InRange(mp, 1.3e5, 1.9e5);
                // The sway mechanism holds V = 4 Mp / h (2.1e5 N, a little more as the columns
                // take axial force); the fallback moment, 250 MPa over the whole rectangle
                // (4.6875e6 N m), would hold 6.25e6 N.
                double vMax = Globals.BaseShearPush.Take(PushOver.Steps).Max();
                Assert.InRange(vMax, 0.9 * 4 * mp / 3, 1.15 * 4 * mp / 3);
                return "ok";
            });
            Assert.Equal("ok", done);
        }
    }

    /// <summary>An IFC with frames and walls written by the program's exporter, read back.</summary>
    public class IfcWallRoundTripTests : IClassFixture<ExchangeTests.Window>
    {
        readonly ExchangeTests.Window w;

        public IfcWallRoundTripTests(ExchangeTests.Window window) { w = window; }

        static string[] Shells(AMSAPI api, ShellKind kind)
        {
            return api.GetShellList(kind).Select(s => string.Join(" ", s.Joints.Select(j =>
            {
                var p = api.GetJointCoordinates(j);
                return $"{p.X:0.###},{p.Y:0.###},{p.Z:0.###}";
            }).OrderBy(t => t, StringComparer.Ordinal))).OrderBy(t => t, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void AnExportedIfcWithTwoWallsImportsBackItsWallsJointsAndStories()
        {
            string path = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N") + ".ifc");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string[] before = w.Do(() =>
            {
                Myglobals.TheFileIsChanged = 0;
                w.Main.MakeNewFile(0);
                var api = new AMSAPI(w.Main);
                api.SetStories(0, new[] { new StoryDefinition("Story1", 3.0) });
                int mat = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
                int sec = api.EnsureFrameSection("C40x40", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
                StructuralWall ws = WallStoreAccess.EnsureWall(1);
                ws.Name = "W20"; ws.MaterialIndex = mat; ws.Thickness = 0.2;
                StructuralSlab ss = SlabStoreAccess.EnsureSlab(1);
                ss.Name = "S20"; ss.Thickness = 0.2; ss.SlabThickness = 0.2; ss.MaterialIndex = mat;
                Slab.Number = Math.Max(Slab.Number, 1);
                // Two columns at x = 0 and 8, two 4 m by 3 m walls along X at y = 5 and 10, and a
                // slab on them.
                api.AddFrame(api.AddJoint(0, 0, 0), api.AddJoint(0, 0, 3), sec);
                api.AddFrame(api.AddJoint(8, 0, 0), api.AddJoint(8, 0, 3), sec);
                foreach (double y in new[] { 5.0, 10.0 })
                {
                    int a = api.AddJoint(0, y, 0), b = api.AddJoint(4, y, 0), c = api.AddJoint(4, y, 3), d = api.AddJoint(0, y, 3);
                    Assert.True(api.AddShell(new[] { a, b, c, d }, ShellKind.Wall, 1) > 0);
                }
                Assert.True(api.AddShell(new[] { api.AddJoint(0, 5, 3), api.AddJoint(4, 5, 3), api.AddJoint(4, 10, 3), api.AddJoint(0, 10, 3) }, ShellKind.Slab, 1) > 0);
                Myglobals.TheFileIsChanged = 0;
                return Shells(api, ShellKind.Wall).Concat(Shells(api, ShellKind.Slab)).ToArray();
            });
            Assert.Equal(3, before.Length);
            ExportResult written = w.Do(() => new IFCExporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage },
                ExportOptions.FromLegacyFlags(IFCExportMode.Structural)).Export(path));
            Assert.True(written.IsSuccess, written.ErrorMessage);

            w.Do(() => { Myglobals.TheFileIsChanged = 0; w.Main.MakeNewFile(0); });
            ImportResult read = null;
            List<string> boxes = w.DoClosingBoxes(() => read = new IFCImporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage }, new ImportOptions()).Import(path));
            Assert.True(read.IsSuccess && boxes.Count == 0, read.ErrorMessage + " " + string.Join(" | ", boxes));
            var back = w.Do(() => new AMSAPI(w.Main));
            Assert.Equal(before, w.Do(() => Shells(back, ShellKind.Wall).Concat(Shells(back, ShellKind.Slab)).ToArray()));
            Assert.Equal(2, w.Do(() => back.FrameCount));
            Assert.Equal(new[] { 0.0, 3.0 }, w.Do(() => back.GetStories().Select(s => s.Elevation).ToArray()));
        }
    }
}
