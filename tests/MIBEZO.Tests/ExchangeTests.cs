/*
 * Tests File > Import and File > Export against one main window that lives for the whole class.
 * The Window fixture starts a trial, runs MainForm on its own STA thread, and hands every step to
 * that thread through Do, so model edits and exporter calls run on the thread that made the form.
 * Tests that touch the model start from MakeNewFile, build it through AMSAPI, write it with an
 * exporter, then read it back or parse the file. Frames compares models as sorted endpoint
 * strings. Windows the steps raise are closed by DoClosingBoxes or answered by DoAnswering on a
 * watcher thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using Xunit;

namespace MIBEZO.Tests
{
    /// <summary>
    /// File > Import and File > Export (IFC, DXF, E2K, CSV, AutoCAD, ETABS) and the drawing-sheet
    /// DXF, run in one main window shown on its own UI thread, as the importers and exporters find
    /// it through MainForm.TryGetMainForm.
    /// </summary>
    public class ExchangeTests : IClassFixture<ExchangeTests.Window>
    {
        /// <summary>
        /// xUnit makes one Window for every test in ExchangeTests and disposes it after the last
        /// one, so all tests share this form and the global model state behind it.
        /// </summary>
        public sealed class Window : IDisposable
        {
            /// <summary>
            /// Assigned on the UI thread inside the thread body. The constructor only reads it
            /// after the Shown wait returns, and Shown can only fire once the assignment has run.
            /// </summary>
            public MainForm Main;
            /// <summary>
            /// The thread that runs Application.Run. Dispose passes it to CloseWindow so the close
            /// can wait for the thread to end.
            /// </summary>
            readonly Thread ui;

            public Window()
            {
                TestEnvironment.FreshAppData();
                // A running trial skips the start-up offer; it still allows no export.
                MIBEZO.Licensing.TrialStore.StartTrial();
                // Invalidate comes after StartTrial and before the form is made, so the window
                // created below starts under the running trial.
                MIBEZO.Licensing.LicenseService.Invalidate();
                // Set from the UI thread when the form is first displayed. The constructor blocks
                // on it so that no test runs before the window exists.
                var shown = new ManualResetEventSlim();
                // The form is made inside the thread body so that it belongs to this thread, the
                // same thread whose message loop Application.Run runs for it.
                ui = new Thread(() =>
                {
                    Main = new MainForm(null);
                    Main.Shown += (s, e) => shown.Set();
                    TestEnvironment.KeepAwake();
                    Application.Run(Main);
                });
                // The apartment state must be set before Start, because it cannot be changed once
                // the thread is running. WinForms needs STA.
                ui.SetApartmentState(ApartmentState.STA);
                // As a background thread it does not keep the test process alive if the window
                // never closes.
                ui.IsBackground = true;
                ui.Start();
                // If Shown does not fire within 60 s the fixture constructor throws, and xUnit
                // then fails every test in the class.
                Assert.True(shown.Wait(60000), "the main window was not shown");
            }

            /// <summary>
            /// Runs f on Main's UI thread through TestEnvironment.OnUi, waits for it, and returns
            /// its value. Tests read and change model state only through these calls.
            /// </summary>
            public T Do<T>(Func<T> f) { return TestEnvironment.OnUi(Main, f); }
            /// <summary>
            /// Wraps the action in a function that returns 0, so actions go through the same OnUi
            /// path as functions.
            /// </summary>
            public void Do(Action a) { TestEnvironment.OnUi(Main, () => { a(); return 0; }); }

            /// <summary>Runs a step on the UI thread and closes every other window it shows, giving their texts.</summary>
            public List<string> DoClosingBoxes(Action a)
            {
                // Do blocks until the step returns, so it runs inside RunClosingWindows. Any box
                // that the step shows modally is closed while the step is still waiting on it.
                return TestEnvironment.RunClosingWindows(() => Do(a));
            }

            public void Dispose()
            {
                // With the changed flag at 0, closing raises no save question. Any other window
                // the close shows is still closed by DoClosingBoxes.
                Myglobals.TheFileIsChanged = 0;
                // An InvalidOperationException from the close step is ignored. The assert below
                // then checks that the form and its thread really did end.
                try { DoClosingBoxes(() => Main.Close()); } catch (InvalidOperationException) { }
                Assert.True(TestEnvironment.CloseWindow(Main, ui), "the main window did not close: " + TestEnvironment.CloseFailure);
            }
        }

        /// <summary>
        /// The shared fixture that xUnit passes to the constructor.
        /// </summary>
        readonly Window w;

        public ExchangeTests(Window window) { w = window; }

        /// <summary>
        /// Each call makes a fresh folder named by a GUID. Files with the same name, such as
        /// broken.dxf in a loop, therefore never overwrite each other.
        /// </summary>
        static string Temp(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Finds a static method, public or not, by type name, method name and argument count. The
        /// type lookup throws if the type is missing, and Single throws unless exactly one overload
        /// has that count.
        /// </summary>
        static object CallInternal(string type, string method, params object[] args)
        {
            Type t = typeof(MainForm).Assembly.GetType(type, true);
            MethodInfo m = t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(x => x.Name == method && x.GetParameters().Length == args.Length);
            // The reflection wrapper is unwrapped, so the test sees the method's own exception
            // rather than TargetInvocationException.
            try { return m.Invoke(null, args); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        /// <summary>A new model: two columns and a beam on one story, with a live load of 12.5 kN/m on the beam (the model keeps N).</summary>
        void BuildPortal()
        {
            w.Do(() =>
            {
                Myglobals.TheFileIsChanged = 0;
                w.Main.MakeNewFile(0);
                var api = new AMSAPI(w.Main);
                int concrete = api.EnsureMaterial("C30", 3.0e7, 0.2, 25, 0, 0);
                int section = api.EnsureFrameSection("B30x50", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, concrete);
                // Joint a (0,0,0), b (6,0,0), c (6,0,3) and d (0,0,3), numbered 1 to 4 in that
                // order, which the CSV test relies on.
                int a = api.AddJoint(0, 0, 0), b = api.AddJoint(6, 0, 0), c = api.AddJoint(6, 0, 3), d = api.AddJoint(0, 0, 3);
                api.AddFrame(a, d, section);
                api.AddFrame(b, c, section);
                // Frame 3 is the 6 m beam from d to c. Frames 1 (a to d) and 2 (b to c) are the 3
                // m columns.
                int beam = api.AddFrame(d, c, section);
                int live = api.EnsureLoadPattern("LIVE", "Live");
                // 12500 N/m is the 12.5 kN/m of the summary. The E2K test expects it back as FVAL
                // 12.5.
                api.AddFrameUniformLoad(beam, live, 12500, ShellLoadDirectionKind.Gravity);
                Myglobals.TheFileIsChanged = 0;
            });
        }

        List<string> Frames()
        {
            // Each frame becomes its two end coordinates with up to three decimals. The two ends
            // are sorted, then the whole list is sorted, so models compare equal whatever their
            // frame numbers or member directions. For example, the beam from d to c gives
            // "0,0,3-6,0,3".
            return w.Do(() => new AMSAPI(w.Main).GetFrameList().Select(f =>
            {
                var api = new AMSAPI(w.Main);
                var p = api.GetJointCoordinates(f.StartJoint);
                var q = api.GetJointCoordinates(f.EndJoint);
                string[] ends = { $"{p.X:0.###},{p.Y:0.###},{p.Z:0.###}", $"{q.X:0.###},{q.Y:0.###},{q.Z:0.###}" };
                Array.Sort(ends, StringComparer.Ordinal);
                return ends[0] + "-" + ends[1];
            }).OrderBy(s => s, StringComparer.Ordinal).ToList());
        }

        /// <summary>
        /// Walks from the top-level File menu down the named path, matching item texts with the
        /// &amp; mnemonic removed. Single throws if a name is missing or appears twice at its
        /// level.
        /// </summary>
        static ToolStripMenuItem FileItem(MainForm main, params string[] path)
        {
            ToolStripMenuItem item = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == "File");
            foreach (string name in path)
                item = item.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text.Replace("&", "") == name);
            return item;
        }

        [Fact]
        public void EveryExportCommandRefusesWithoutALicence()
        {
            BuildPortal();
            string blocked = w.Do(() => MIBEZO.Licensing.LicenseMessages.ExportBlocked());
            // Every export command on the File > Export menu in turn. Each click runs on the UI
            // thread, and every window it opens is closed and its text kept.
            foreach (string name in new[] { "IFC File...", "DXF File...", "ETABS .e2k Text File...", "CSV File...", "Create Model in ETABS" })
            {
                List<string> boxes = w.DoClosingBoxes(() => FileItem(w.Main, "Export", name).PerformClick());
                // The notice comes before any file dialog, so it is the only window shown.
                Assert.True(boxes.Count == 1 && boxes[0].Contains(blocked), name + ": " + string.Join(" | ", boxes));
            }
        }

        [Fact]
        public void AnIfcFileWrittenByTheExporterImportsBackItsFrames()
        {
            BuildPortal();
            List<string> before = Frames();
            string path = Temp("portal.ifc");
            // The exporter is called directly rather than through File > Export, which refuses in
            // this unlicensed window, as the test above shows.
            ExportResult written = w.Do(() => new IFCExporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage },
                ExportOptions.FromLegacyFlags(IFCExportMode.Structural)).Export(path));
            Assert.True(written.IsSuccess, written.ErrorMessage);

            w.Do(() => { Myglobals.TheFileIsChanged = 0; w.Main.MakeNewFile(0); });
            Assert.Empty(Frames());
            ImportResult read = null;
            // read is assigned inside the step. The texts of any boxes the importer shows are kept
            // and added to the failure message.
            List<string> boxes = w.DoClosingBoxes(() => read = new IFCImporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage }, new ImportOptions()).Import(path));
            Assert.True(read.IsSuccess, read.ErrorMessage + " " + string.Join(" | ", boxes));
            // Equal sorted endpoint strings mean every frame came back at the same place. Frame
            // numbers and member directions are not compared.
            Assert.Equal(before, Frames());
        }

        /// <summary>
        /// Runs a step on the UI thread while another thread answers what it shows: the file
        /// dialog opens <paramref name="path"/>, a message box takes <paramref name="button"/>
        /// or its only one. Gives the boxes' texts.
        /// </summary>
        List<string> DoAnswering(Action step, string path, string button)
        {
            // Filled on the UI thread through BeginInvoke and read on this thread at the end, so
            // every access is made under a lock on the list.
            var texts = new List<string>();
            // Forms already open before the step are never answered. Only windows the step itself
            // opens are pressed.
            Form[] before = TestEnvironment.OpenFormsNow();
            // Set in the finally below once the step has returned or thrown. Volatile reads and
            // writes let the watcher loop see the change.
            bool done = false;
            var answer = new Thread(() =>
            {
                var answered = new List<Form>();
                // Polls every 100 ms until the step is done.
                while (!Volatile.Read(ref done))
                {
                    Thread.Sleep(100);
                    // Takes a form that is new since the step began, visible, has a handle, is not
                    // the main window and has not yet been answered. The answered list keeps a
                    // window that takes several polls to close from being pressed twice.
                    Form f = TestEnvironment.OpenFormsNow().FirstOrDefault(x => !(x is MainForm) && !before.Contains(x) && !answered.Contains(x) && x.Visible && x.IsHandleCreated);
                    if (f == null) continue;
                    answered.Add(f);
                    // BeginInvoke queues the answer on the form's own thread without waiting for
                    // it, so the watcher keeps polling while the click runs.
                    f.BeginInvoke(new Action(() =>
                    {
                        // A message box gets the button that was asked for. Any other window is
                        // taken to be the file dialog and gets Open.
                        string press = TestEnvironment.IsMessageBox(f) ? button : "Open";
                        Button[] buttons = f.Controls.OfType<Button>().ToArray();
                        // Presses the button whose text matches. If none matches, it presses the
                        // only button, and Single throws if there are several.
                        Button pressed = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == press) ?? buttons.Single();
                        if (!TestEnvironment.IsMessageBox(f))
                        {
                            // The file's folder first, as a user goes to it: Mono's dialog opens nothing while
                            // the folder it shows (by default the desktop) does not exist.
                            ComboBox name = f.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
                            name.Text = Path.GetDirectoryName(path);
                            pressed.PerformClick();
                            // After the first click has gone to the folder, the full path is put
                            // in the name box, where the click below opens it.
                            name.Text = path;
                        }
                        else lock (texts) texts.Add(TestEnvironment.BoxText(f));
                        // For a message box this is the only click. For the file dialog it is the
                        // second click, which opens the file.
                        pressed.PerformClick();
                    }));
                }
            });
            answer.IsBackground = true;
            answer.Start();
            using (TestEnvironment.ExpectMessageBoxes())
                try { w.Do(step); }
                finally { Volatile.Write(ref done, true); answer.Join(TimeSpan.FromSeconds(5)); }
            // Returns a copy made under the lock, so later answers cannot change what the caller
            // holds.
            lock (texts) return texts.ToList();
        }

        [Fact]
        public void AnIfcImportedOverAnAnalysedModelDropsItsAnalysisAndGroups()
        {
            // A two-story frame written to IFC: three more joints than the portal it is read over.
            string path = Temp("two-story.ifc");
            w.Do(() =>
            {
                Myglobals.TheFileIsChanged = 0;
                w.Main.MakeNewFile(0);
                var api = new AMSAPI(w.Main);
                // AnIfcImportedOverAnAnalysedModelDropsItsAnalysisAndGroups adds two columns on
                // portal joints 2 and 3 up to joints a and b at 8 m, then beams from a to b and
                // from b to c. AddJoint's extra arguments are passed as they stand.
                TestEnvironment.ConcretePortal(api, 25, SupportType.Fixed, "LIVE", "Live", 10000);
                // The section uses material 1.
                int column = api.EnsureFrameSection("C400x400-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, 1);
                int a = api.AddJoint(0, 0, 8, 0.01, false), b = api.AddJoint(6, 0, 8, 0.01, false), c = api.AddJoint(12, 0, 8, 0.01, false);
                api.AddFrame(2, a, column); api.AddFrame(3, b, column); api.AddFrame(a, b, column); api.AddFrame(b, c, column);
                ExportResult written = new IFCExporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage },
                    ExportOptions.FromLegacyFlags(IFCExportMode.Structural)).Export(path);
                Assert.True(written.IsSuccess, written.ErrorMessage);
            });
            List<string> twoStory = Frames();

            // The portal analysed, with its beam and column groups, its deformed shape shown.
            w.Do(() =>
            {
                Myglobals.TheFileIsChanged = 0;
                w.Main.MakeNewFile(0);
                TestEnvironment.ConcretePortal(new AMSAPI(w.Main), 25, SupportType.Fixed, "LIVE", "Live", 10000);
                w.Main.RunExplorerAction("action:beamGroups");
                w.Main.RunExplorerAction("action:columnGroups");
                // ApiRunAnalysis gives 1 when the analysis runs.
                Assert.Equal(1, w.Main.ApiRunAnalysis());
                using (var deformed = new ShowDeformedShapeForm()) AnalysisResultsTests.PressOk(w.Main, deformed, "LIVE");
                // The changed flag set to 1 makes the import ask whether to save first. That is
                // the one box DoAnswering answers below.
                Myglobals.TheFileIsChanged = 1;
            });
            List<string> portal = Frames();
            // The import goes through the menu, so the save prompt and the file dialog both
            // appear.
            Action import = () => TestEnvironment.MenuItem(w.Main, "File", "Import", "IFC File...").PerformClick();

            // Cancel at the save prompt keeps the portal, its analysis and its groups.
            Assert.Single(DoAnswering(import, path, "Cancel"));
            Assert.Equal(portal, Frames());
            // The analysis flags stay at 1 and the group counts stay at 1 and 2, as set up above.
            Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { Myglobals.IfAnalysis, Myglobals.StructureIsBlocked, Jaez.Number, Aamood.Number });

            // No: the two stories come in as a new model, with no message, analysis or group of the portal.
            Assert.Single(DoAnswering(import, path, "No"));
            Assert.Equal(twoStory, Frames());
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Myglobals.IfAnalysis, Myglobals.StructureIsBlocked, Jaez.Number, Aamood.Number });

            // Its own analysis: the file names the concrete but carries no stiffness, so it is given
            // as Define > Materials would; fixed at the base, 1 kN/m down on its seven members (34 m).
            double[] reactions = w.Do(() =>
            {
                var api = new AMSAPI(w.Main);
                var concrete = MaterialStoreAccess.EnsureMaterial(1);
                // The shear modulus is E / (2(1 + ν)): with ν = 0.2 that is 25000 / 2.4.
                concrete.Elastisity = 25000; concrete.PoissonRatio = 0.2; concrete.ShearModulus = 25000 / 2.4;
                int dead = api.EnsureLoadPattern("DEAD", "Dead");
                // Frames are numbered from 1 to FrameCount, and every frame gets 1000 N/m of
                // gravity load.
                for (int f = 1; f <= api.FrameCount; f++) api.AddFrameUniformLoad(f, dead, 1000, ShellLoadDirectionKind.Gravity);
                // Base joints are those with z below 1e-6. Each of them is fixed.
                int[] bases = api.GetJointList().Where(p => p.Z < 1e-6).Select(p => p.Index).ToArray();
                foreach (int j in bases) api.SetSupport(j, SupportType.Fixed);
                Assert.Equal(1, w.Main.ApiRunAnalysis());
                // For each base joint, takes the third component of the DEAD reaction's maximum.
                return bases.Select(j => { JointResultRange r; Assert.True(api.TryGetJointReaction(j, "DEAD", out r)); return r.Max[2]; }).ToArray();
            });
            // 1000 N/m over 34 m of members is 34000 N. The reactions must sum to that within
            // three decimal places.
            Assert.Equal(34000, reactions.Sum(), 3);
        }

        [Fact]
        public void MalformedIfcAndDxfFilesAreReportedNotImported()
        {
            BuildPortal();
            List<string> before = Frames();
            string ifc = Temp("broken.ifc");
            // A first line that is not IFC, then an entity with an unclosed argument list.
            File.WriteAllText(ifc, "this is not an IFC file\n#1=IFCWALL(;\n");
            ImportResult read = null;
            List<string> boxes = w.DoClosingBoxes(() => read = new IFCImporter(w.Main, new LanguageSettings { LanguageCode = Myglobals.TheLanguage }, new ImportOptions()).Import(ifc));
            Assert.False(read.IsSuccess);
            // The importer reports the failure in exactly one box.
            Assert.Single(boxes);
            Assert.Equal(before, Frames());

            int lines = Myglobals.LineObjectNumber;
            // Three texts: a LINE whose x value is "x1", two lines with no group-code pairs, and a
            // code with no section. Each text must fail, return a non-empty error and add no plan
            // line.
            foreach (string text in new[] { "0\nSECTION\n2\nENTITIES\n0\nLINE\n10\nx1\n0\nENDSEC\n0\nEOF\n", "hello\nworld\n", "999\nnothing here\n" })
            {
                string dxf = Temp("broken.dxf");
                File.WriteAllText(dxf, text);
                string error = null;
                Assert.False(w.Do(() => w.Main.ImportDxf(dxf, out error)), text);
                Assert.False(string.IsNullOrEmpty(error));
            }
            Assert.Equal(lines, Myglobals.LineObjectNumber);
        }

        [Fact]
        public void DxfLinesAndACircleImportOntoThePlanAndExportBack()
        {
            // Each count is read after the new file is made, so the asserts below measure only
            // what the import adds.
            w.Do(() => { Myglobals.TheFileIsChanged = 0; w.Main.MakeNewFile(0); });
            int lines = Myglobals.LineObjectNumber, circles = Myglobals.CircleObjectNumber;
            string dxf = Temp("plan.dxf");
            // Group code 62 with value 1 gives the second line its colour, read back as "Red". The
            // circle's 40 is its radius, 0.75.
            File.WriteAllText(dxf, string.Join("\n", new[]
            {
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "0", "10", "0.0", "20", "0.0", "11", "5.5", "21", "0.0",
                "0", "LINE", "8", "0", "62", "1", "10", "5.5", "20", "0.0", "11", "5.5", "21", "4.25",
                "0", "CIRCLE", "8", "0", "10", "2.0", "20", "1.5", "40", "0.75",
                "0", "ENDSEC", "0", "EOF", ""
            }));
            string error = null;
            Assert.True(w.Do(() => w.Main.ImportDxf(dxf, out error)), error);

            Assert.Equal(lines + 2, Myglobals.LineObjectNumber);
            Assert.Equal(circles + 1, Myglobals.CircleObjectNumber);
            // Imported plan graphics lie at the level of the selected story.
            double z = DROWcls.levelValue[Myglobals.SelectedStory];
            // The last plan line is the second line in the DXF.
            LineObjects second = w.Do(() => w.Main.LineObject[Myglobals.LineObjectNumber]);
            Assert.Equal(new[] { 5.5, 0, z, 5.5, 4.25, z }, new[] { second.X1Real, second.Y1Real, second.Z1Real, second.X2Real, second.Y2Real, second.Z2Real });
            Assert.Equal("Red", second.Color);
            CircleObjects circle = w.Do(() => w.Main.CircleObject[Myglobals.CircleObjectNumber]);
            // The diameter is twice the DXF radius: 2 × 0.75 = 1.5.
            Assert.Equal(new[] { 2.0, 1.5, z, 1.5 }, new[] { circle.XReal, circle.YReal, circle.ZReal, circle.Diameter });

            // Behind the licence check the DXF writer puts the plan's lines and circles in a file
            // the reader takes back.
            string back = Temp("back.dxf");
            // WriteFile is called directly to get past the licence check on the export command.
            w.Do(() => DXFExport.WriteFile(back));
            var cad = new CADImage();
            cad.LoadFromFile(back);
            var read = new List<DXFEntity>();
            cad.Iterate(e => read.Add(e));
            // Every plan line is written, so the count is compared with all plan lines and not
            // just the two imported.
            Assert.Equal(Myglobals.LineObjectNumber, read.OfType<DXFLine>().Count());
            DXFCircle c = read.OfType<DXFCircle>().Single();
            // The reader gives floats, so the expected values are floats.
            Assert.Equal(new[] { 2f, 1.5f, 0.75f }, new[] { c.Point1.X, c.Point1.Y, c.radius });
        }

        [Fact]
        public void TheE2kTextHoldsTheStoriesFramesAndLoads()
        {
            BuildPortal();
            // Build is reached by reflection and returns an object whose public Text field holds
            // the file text.
            object result = w.Do(() => CallInternal("MIBEZO.E2kExporter", "Build", "portal"));
            string text = (string)result.GetType().GetField("Text").GetValue(result);
            // The columns run from 0 to 3 m, so Story1 is 3 m high above Base at 0.
            Assert.Contains("  STORY \"Story1\"  HEIGHT 3", text);
            Assert.Contains("  STORY \"Base\"  ELEV 0", text);
            // One LINE row for each of the portal's three frames.
            Assert.Equal(3, text.Split('\n').Count(l => l.StartsWith("  LINE  ")));
            // The 12500 N/m beam load is written in kN as FVAL 12.5 under load case LIVE.
            Assert.Contains(text.Split('\n'), l => l.StartsWith("  LINELOAD  ") && l.Contains("LC \"LIVE\"") && l.Contains("FVAL 12.5"));
            Assert.Contains(text.Split('\n'), l => l.StartsWith("  LOADPATTERN \"LIVE\""));

            // The start-up export (AMS_EXPORT_E2K) refuses without a licence and says so beside the target.
            string target = Temp("start.e2k");
            // RunHeadlessIfRequested is run with AMS_EXPORT_E2K set to the target. The finally
            // clears it so that no later code sees it.
            Environment.SetEnvironmentVariable("AMS_EXPORT_E2K", target);
            try { w.Do(() => CallInternal("MIBEZO.E2kExporter", "RunHeadlessIfRequested")); }
            finally { Environment.SetEnvironmentVariable("AMS_EXPORT_E2K", null); }
            Assert.False(File.Exists(target));
            // No e2k is written. An .error.txt file next to the target records the refusal.
            Assert.StartsWith("LICENSE_HEADLESS_REFUSED", File.ReadAllText(target + ".error.txt"));
        }

        [Fact]
        public void TheCsvFileListsTheModelsFrames()
        {
            BuildPortal();
            string path = Temp("portal.csv");
            w.Do(() => CallInternal("MIBEZO.CSVClass", "SaveCSV", path));
            string[] rows = File.ReadAllLines(path);
            // The frame block starts at this marker row. The next row gives the frame count, and
            // the rows after a header row hold one frame each.
            int at = Array.IndexOf(rows, "=== FRAMES ===");
            Assert.True(at >= 0);
            Assert.Equal("FrameNumber,3", rows[at + 1]);
            // The first three fields of each frame row are frame number, start joint and end
            // joint. With a=1, b=2, c=3 and d=4, frame 1 a–d gives "1,1,4", frame 2 b–c gives
            // "2,2,3" and frame 3 d–c gives "3,4,3".
            var joints = Enumerable.Range(at + 3, 3).Select(i => string.Join(",", rows[i].Split(',').Take(3))).ToList();
            Assert.Equal(new[] { "1,1,4", "2,2,3", "3,4,3" }, joints);
        }

        [Fact]
        public void EtabsAndAutocadReportTheProgramIsMissingAndTheWindowStays()
        {
            BuildPortal();
            List<string> boxes = w.DoClosingBoxes(() =>
            {
                Type etabs = typeof(MainForm).Assembly.GetType("MIBEZO.ETABSAPI");
                // Activator is given true so a non-public constructor may be used. ETABSRun runs
                // inside DoClosingBoxes, which keeps the text of the box it shows.
                etabs.GetMethod("ETABSRun").Invoke(Activator.CreateInstance(etabs, true), null);
            });
            Assert.Contains(boxes, b => b.Contains("ETABS is not available"));
            // The message leaves the main window open and not disposed.
            Assert.True(w.Do(() => w.Main.Visible && !w.Main.IsDisposed));

            // Made and shown on the UI thread, owned by the main window.
            AutocadExportForm form = w.Do(() => { var f = new AutocadExportForm(); f.Show(w.Main); return f; });
            try
            {
                // The command refuses an unlicensed copy first; behind that check AutoCAD is looked for.
                Button draw = w.Do(() => form.Controls.OfType<Button>().Single(b => b.Name == "button1"));
                Assert.Contains(w.DoClosingBoxes(draw.PerformClick), b => b.Contains("only available in the activated version"));
                // openAutocad is private and is invoked directly, to reach the AutoCAD lookup
                // behind the licence check.
                MethodInfo open = typeof(AutocadExportForm).GetMethod("openAutocad", BindingFlags.Instance | BindingFlags.NonPublic);
                DateTime started = DateTime.UtcNow;
                boxes = w.DoClosingBoxes(() => open.Invoke(form, null));
                Assert.Contains(boxes, b => b.Contains("AutoCAD is not available"));
                // The failed lookup must come back within 5 s.
                Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
                Assert.True(w.Do(() => form.Visible && !form.IsDisposed && w.Main.Visible));
            }
            finally { w.Do(() => form.Close()); }
        }

        /// <summary>Member <paramref name="id"/> placed at point <paramref name="at"/> along direction <paramref name="axis"/> (0: up), shown by item <paramref name="item"/>.</summary>
        static void Member(IFCDataModel data, IFCStructuralElement member, int id, int at, int axis, int item)
        {
            // Each member uses the four ids after its own: id+1 is the local placement, id+2 the
            // axis placement, id+3 the product shape and id+4 the representation. The members here
            // at 100, 200, 300 and 700 therefore never clash, and their geometry items use ids
            // outside those ranges.
            data.LocalPlacements.Add(new IFCLocalPlacement { Id = id + 1, RelativePlacementRef = id + 2 });
            data.Placements.Add(new IFCAxis2Placement3D { Id = id + 2, LocationRef = at, AxisRef = axis });
            data.ProductDefinitionShapes.Add(new IFCProductDefinitionShape { Id = id + 3, RepresentationRef = id + 4 });
            data.ShapeRepresentations.Add(new IFCShapeRepresentation { Id = id + 4, ItemsRef = new List<int> { item } });
            member.Id = id; member.Name = "M" + id; member.ObjectPlacementRef = id + 1; member.RepresentationRef = id + 3;
            // The member goes into the list for its type. Anything that is not a column or a wall
            // must be a beam, or the cast throws.
            if (member is IFCColumn column) data.Columns.Add(column);
            else if (member is IFCWall wall) data.Walls.Add(wall);
            else data.Beams.Add((IFCBeam)member);
        }

        [Fact]
        public void TheIfcModelBuilderFindsAMergedSectionABrepBeamsLengthAndAPolygonWallsSize()
        {
            var data = new IFCDataModel();
            // Section 11 has the same shape as 10, so the builder keeps 10 for both.
            data.Sections.Add(new IFCSection { Id = 10, Name = "B30x50", Width = 0.3, Depth = 0.5 });
            data.Sections.Add(new IFCSection { Id = 11, Name = "B30x50-2", Width = 0.3, Depth = 0.5 });
            data.Points.Add(new IFCPoint { Id = 1, X = 0, Y = 0, Z = 0 });
            data.Points.Add(new IFCPoint { Id = 2, X = 0, Y = 0, Z = 3 });
            data.Points.Add(new IFCPoint { Id = 3, X = 0, Y = 5, Z = 3 });
            data.Directions.Add(new IFCDirection { Id = 4, X = 1, Y = 0, Z = 0 });
            // The column at 100 is section 10 extruded 3 m up from point 1.
            data.ExtrudedAreaSolids.Add(new IFCExtrudedAreaSolid { Id = 105, SweptAreaRef = 10, Depth = 3 });
            Member(data, new IFCColumn(), 100, 1, 0, 105);
            // The beam at 200 is section 11 extruded 6 m along direction 4 (x) from point 2.
            data.ExtrudedAreaSolids.Add(new IFCExtrudedAreaSolid { Id = 205, SweptAreaRef = 11, Depth = 6 });
            Member(data, new IFCBeam(), 200, 2, 4, 205);

            // A 6 m beam along x given only as a faceted box 0.3 wide and 0.5 deep under its axis,
            // each face a loop round its four corners.
            for (int k = 0; k < 8; k++)
                data.Points.Add(new IFCPoint { Id = 400 + k, X = 6 * (k / 4), Y = 4.85 + 0.3 * (k / 2 % 2), Z = 2.5 + 0.5 * (k % 2) });
            var shell = new IFCClosedShell { Id = 306 };
            // The weight of each axis in the corner number: x 4, y 2, z 1.
            int[] bit = { 4, 2, 1 };
            for (int axis = 0, face = 0; axis < 3; axis++)
                for (int side = 0; side < 2; side++, face++)
                {
                    // a and b are the weights of the two other axes, and c picks the face's side
                    // along this axis. For example, axis 0 with side 1 gives corners 404, 406, 407
                    // and 405, the face at x = 6.
                    int a = bit[(axis + 1) % 3], b = bit[(axis + 2) % 3], c = side * bit[axis];
                    data.PolyLoops.Add(new IFCPolyLoop { Id = 500 + face, PointRefs = new List<int> { 400 + c, 400 + c + a, 400 + c + a + b, 400 + c + b } });
                    // Each loop is wrapped in a bound, the bound in a face, and the face is added
                    // to the shell. The builder follows that chain from the brep.
                    data.FaceOuterBounds.Add(new IFCFaceOuterBound { Id = 510 + face, PolyLoopRef = 500 + face });
                    data.Faces.Add(new IFCFace { Id = 520 + face, BoundRef = 510 + face });
                    shell.FaceRefs.Add(520 + face);
                }
            data.ClosedShells.Add(shell);
            // Brep 305 takes shell 306 as its outer bound, and the beam at 300 is placed at point
            // 3 along x.
            data.FacetedBreps.Add(new IFCFacetedBrep { Id = 305, OuterBoundRef = 306 });
            Member(data, new IFCBeam(), 300, 3, 4, 305);

            // A wall swept from a 4 m x 0.2 m outline centred on its placement, with no section.
            data.PolylineSections.Add(new IFCPolylineSection { Id = 600, Points = new List<IFCPoint> {
                new IFCPoint { X = -2, Y = -0.1 }, new IFCPoint { X = 2, Y = -0.1 }, new IFCPoint { X = 2, Y = 0.1 }, new IFCPoint { X = -2, Y = 0.1 } } });
            data.ExtrudedAreaSolids.Add(new IFCExtrudedAreaSolid { Id = 605, SweptAreaRef = 600, Depth = 3 });
            // The wall at 700 has only the outline 600 as its swept area and no IFCSection, so its
            // size must come from the outline.
            Member(data, new IFCWall(), 700, 1, 0, 605);

            StructuralModel model = new StructuralModelBuilder(data, new ImportOptions()).Build();
            List<StructuralFrameElement> frames = model.FrameElements.ToList();
            // Sections 10 and 11 are merged, leaving one section, and the first two frames both
            // use section 1.
            Assert.Single(model.Sections);
            Assert.Equal(new[] { 1, 1 }, frames.Take(2).Select(f => f.SectionIndex));
            // The brep beam's length comes from the box's 6 m extent along x.
            Assert.Equal(6.0, frames[2].Length, 6);
            StructuralShellElement wall = model.ShellElements.Single();
            // The outline's x extent of −2 to 2 gives a 4 m length, and its y extent of −0.1 to
            // 0.1 gives the 0.2 m thickness.
            double[] xs = wall.JointIndices.Select(j => model.Joints.Single(p => p.Index == j).X).ToArray();
            Assert.Equal(4.0, xs.Max() - xs.Min(), 6);
            Assert.Equal(0.2, wall.Thickness, 6);
        }

        [Fact]
        public void ASheetWithAViewportIsWrittenToDxf()
        {
            BuildPortal();
            var sheet = new DrawingSheet();
            // A plan viewport of story 1, placed at paper point (20, 20) with its crop shown.
            sheet.Viewports.Add(new SheetViewport { Kind = SheetViewportKind.Plan, StoryIndex = 1, PaperX = 20, PaperY = 20, ShowCrop = true });
            string path = Temp("sheet.dxf");
            w.Do(() =>
            {
                // The store is emptied before and after the export. The file holds only this
                // sheet, and later tests do not inherit it.
                DrawingSheetStore.Sheets.Clear();
                DrawingSheetStore.Sheets.Add(sheet);
                try { SheetDxfExporter.ExportToPath(path); }
                finally { DrawingSheetStore.Sheets.Clear(); }
            });
            // The written file is read back with the same DXF reader the import uses.
            var cad = new CADImage();
            cad.LoadFromFile(path);
            var lines = new List<DXFLine>();
            cad.Iterate(e => { if (e is DXFLine l) lines.Add(l); });
            // The viewport's caption underline lies on the VIEWPORT layer.
            Assert.Contains(lines, l => l.layer != null && l.layer.name == "VIEWPORT");
        }
    }
}
