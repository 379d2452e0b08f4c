using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: MIBEZO.Tests.TestGuard]

namespace MIBEZO.Tests
{
    /// <summary>Set on the test assembly: each test runs under the guard of <see cref="TestEnvironment"/>.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class TestGuardAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            TestEnvironment.BeginTest(methodUnderTest.DeclaringType.Name + "." + methodUnderTest.Name);
        }

        public override void After(MethodInfo methodUnderTest)
        {
            TestEnvironment.EndTest();
        }
    }

    /// <summary>Points the program's per-user state (licence, trial, clock stamp) at a fresh folder.</summary>
    static class TestEnvironment
    {
        /// <summary>How long one test may run; a test still running then fails.</summary>
        public static readonly TimeSpan TestLimit = TimeSpan.FromMinutes(4);

        static readonly object guardLock = new object();
        static readonly Thread guard;
        static readonly List<Form> boxesClosed = new List<Form>();
        static Thread testThread;
        static string testName, lastTest, failure;
        static bool failureThrown, timedOut;
        static DateTime testStarted;
        static int boxesExpected;
        static Form[] formsBefore = new Form[0];

        static TestEnvironment()
        {
            var stop = new ManualResetEventSlim();
            guard = new Thread(() =>
            {
                while (!stop.Wait(100))
                {
                    try { Guard(); }
                    catch (Exception ex) { Console.Error.WriteLine("test guard: " + ex); }
                }
            });
            guard.IsBackground = true;
            guard.Start();
            // The guard ends with the tests, before their domain is unloaded.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => { stop.Set(); guard.Join(5000); };
        }

        /// <summary>
        /// A message box that no helper expects is closed at once and fails the running test with
        /// its text; a test running past <see cref="TestLimit"/> fails, its modal windows are
        /// closed and its waits broken.
        /// </summary>
        static void Guard()
        {
            if (Volatile.Read(ref boxesExpected) == 0)
                foreach (Form box in OpenFormsNow().Where(f => IsMessageBox(f) && f.IsHandleCreated && !f.IsDisposed))
                {
                    lock (guardLock)
                    {
                        boxesClosed.RemoveAll(f => f.IsDisposed);
                        if (boxesClosed.Contains(box)) continue;
                        boxesClosed.Add(box);
                    }
                    Fail("A message box was shown" + (testName == null ? " after " + lastTest + " ended" : "") + ": " + BoxText(box));
                    try { box.BeginInvoke(new Action(box.Close)); } catch { }
                }
            Thread stalled = null;
            lock (guardLock)
                if (testThread != null && !timedOut && DateTime.UtcNow - testStarted > TestLimit)
                {
                    timedOut = true;
                    stalled = testThread;
                }
            if (stalled == null) return;
            Fail(testName + " ran longer than " + TestLimit.TotalMinutes + " minutes; windows open: "
                + string.Join(", ", OpenFormsNow().Select(f => f.GetType().Name + " \"" + f.Text + "\"")));
            foreach (Form f in OpenFormsNow().Where(f => f.Modal || IsMessageBox(f)))
                try { f.BeginInvoke(new Action(f.Close)); } catch { }
            Thread.Sleep(5000);
            lock (guardLock)
                if (testThread == stalled) stalled.Interrupt();
        }

        static void Fail(string message)
        {
            lock (guardLock)
                if (failure == null) failure = message;
        }

        /// <summary>Throws on the test's thread the failure the guard met (a message box, the time limit).</summary>
        public static void Check()
        {
            string message;
            lock (guardLock)
            {
                if (failure == null || failureThrown || Thread.CurrentThread != testThread) return;
                failureThrown = true;
                message = failure;
            }
            throw new XunitException(message);
        }

        /// <summary>What is left of the running test's time (two minutes outside a test).</summary>
        public static TimeSpan Remaining()
        {
            lock (guardLock)
            {
                if (testThread == null) return TimeSpan.FromMinutes(2);
                TimeSpan left = TestLimit - (DateTime.UtcNow - testStarted);
                return left < TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : left;
            }
        }

        [ThreadStatic] static System.Windows.Forms.Timer awake;

        /// <summary>
        /// Under Mono a UI thread waiting in its message loop can miss the wake-up for work posted
        /// to it (a close, an answer, an Invoke) while another thread waits for messages too; a
        /// timer on the thread ends each wait, so posted work always runs.
        /// </summary>
        public static void KeepAwake()
        {
            if (awake != null) return;
            awake = new System.Windows.Forms.Timer { Interval = 100 };
            awake.Start();
        }

        static readonly FieldInfo meshCacheThread = typeof(MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache).GetField("_ui", BindingFlags.NonPublic | BindingFlags.Static);

        internal static void BeginTest(string name)
        {
            KeepAwake();
            // The 3D mesh cache posts its rebuilds to the UI thread it met first, the program's
            // only one; here each test's window may have a thread of its own, which can be gone.
            // Each test starts with none met and no rebuild pending (else a delete's lock on the
            // views would wait for a rebuild that never runs).
            meshCacheThread.SetValue(null, null);
            MIBEZO.OpenGL.Enhanced.EnhancedArchMeshCache.CancelPendingRebuild();
            lock (guardLock)
            {
                testThread = Thread.CurrentThread;
                testName = name;
                testStarted = DateTime.UtcNow;
                failureThrown = false;
                timedOut = false;
            }
            formsBefore = OpenFormsNow();
            Check();
        }

        /// <summary>
        /// Closes the windows the test opened and left open, then fails the test with what the
        /// guard met, if the test did not fail with it already.
        /// </summary>
        internal static void EndTest()
        {
            Form[] left = OpenFormsNow().Where(f => !formsBefore.Contains(f) && !f.IsDisposed && f.TopLevel).ToArray();
            lock (guardLock)
            {
                testThread = null;
                lastTest = testName;
                testName = null;
            }
            // An interrupt the guard sent after the test's last wait does not reach the next test.
            try { Thread.Sleep(0); } catch (ThreadInterruptedException) { }
            string message = null;
            if (left.Length > 0)
            {
                message = "The test left windows open: " + string.Join(", ", left.Select(f => f.GetType().Name + " \"" + f.Text + "\""));
                foreach (Form f in left)
                    if (!CloseWindow(f, null)) message += "; it did not close: " + CloseFailure;
            }
            lock (guardLock)
            {
                if (failure != null && !failureThrown) message = failure + (message == null ? "" : "\n" + message);
                failure = null;
            }
            if (message != null) throw new XunitException(message);
        }

        /// <summary>
        /// Closes a window on its own thread and waits (30 s at most) until it is gone, and its UI
        /// thread too when given; false when it stays (<see cref="CloseFailure"/> tells how).
        /// </summary>
        public static bool CloseWindow(Form window, Thread ui)
        {
            // A window of this thread is disposed here; one of another thread is closed on it.
            if (window != null && !window.IsDisposed && !window.InvokeRequired && ui == null) window.Dispose();
            Func<bool> open = () => (ui != null && ui.IsAlive) || (window != null && !window.IsDisposed && OpenFormsNow().Contains(window));
            int asked = 0, ran = 0;
            var waited = Stopwatch.StartNew();
            for (int i = 0; open() && waited.Elapsed < TimeSpan.FromSeconds(30); i++)
            {
                // Mono drops a close while another window is the active modal one: the close is
                // asked again, and after ten seconds the window is disposed on its thread.
                if (i % 40 == 0 && window != null && !window.IsDisposed && window.IsHandleCreated)
                {
                    bool dispose = i >= 200;
                    try
                    {
                        window.BeginInvoke(new Action(() => { Interlocked.Increment(ref ran); if (dispose) window.Dispose(); else window.Close(); }));
                        asked++;
                    }
                    catch (InvalidOperationException) { }
                }
                Thread.Sleep(50);
            }
            if (!open()) return true;
            Form active = Form.ActiveForm;
            CloseFailure = (window == null ? "" : window.GetType().Name + " disposed " + window.IsDisposed + ", handle " + window.IsHandleCreated + ", ")
                + "asked to close " + asked + " times, ran " + ran + ", thread alive " + (ui != null && ui.IsAlive)
                + (active == null ? "" : ", active " + active.GetType().Name + (active.Modal ? " (modal)" : ""));
            return false;
        }

        /// <summary>How the last window that <see cref="CloseWindow"/> could not close stayed.</summary>
        public static string CloseFailure;

        /// <summary>While the returned scope is open the caller answers message boxes itself: the guard leaves them.</summary>
        public static IDisposable ExpectMessageBoxes()
        {
            Interlocked.Increment(ref boxesExpected);
            return new Scope(() => Interlocked.Decrement(ref boxesExpected));
        }

        sealed class Scope : IDisposable
        {
            Action end;
            public Scope(Action end) { this.end = end; }
            public void Dispose() { Interlocked.Exchange(ref end, null)?.Invoke(); }
        }

        public static bool IsMessageBox(Form f)
        {
            return f.GetType().Name.Contains("MessageBox");
        }

        /// <summary>A window's caption, its controls' texts and its own text fields (the Mono message box keeps its text in a private field).</summary>
        public static string BoxText(Form f)
        {
            var texts = new List<string> { f.Text };
            try { texts.AddRange(f.Controls.Cast<Control>().Select(c => c.Text)); } catch (InvalidOperationException) { }
            texts.AddRange(f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f) as string));
            return string.Join("\n", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>
        /// Runs <paramref name="action"/> on this thread and answers the message box it shows, on
        /// this thread or (<paramref name="shownLater"/>) on a UI thread after the action returned:
        /// the box is closed and its text returned (null: no box, or none within 30 s when shown later).
        /// </summary>
        public static string AnswerMessageBox(Action action, bool shownLater = false)
        {
            string text = null;
            bool done = false;
            IDisposable expected = ExpectMessageBoxes();
            var answer = new Thread(() =>
            {
                var waited = Stopwatch.StartNew();
                while (waited.Elapsed < TimeSpan.FromSeconds(30) && (shownLater || !Volatile.Read(ref done)))
                {
                    Form box = OpenFormsNow().FirstOrDefault(f => IsMessageBox(f) && f.IsHandleCreated && f.Visible);
                    if (box != null)
                    {
                        text = BoxText(box);
                        try { box.BeginInvoke(new Action(box.Close)); } catch (InvalidOperationException) { }
                        while (waited.Elapsed < TimeSpan.FromSeconds(40) && !box.IsDisposed && box.Visible) Thread.Sleep(50);
                        return;
                    }
                    Thread.Sleep(50);
                }
            });
            answer.IsBackground = true;
            answer.Start();
            try { action(); }
            finally
            {
                Volatile.Write(ref done, true);
                answer.Join(TimeSpan.FromSeconds(45));
                expected.Dispose();
            }
            Check();
            return text;
        }

        /// <summary>
        /// Runs <paramref name="step"/> on this thread while another thread closes every window it
        /// shows (message boxes and dialogs alike, not a main window nor one open before); returns
        /// their texts.
        /// </summary>
        public static List<string> RunClosingWindows(Action step)
        {
            var texts = new List<string>();
            var closed = new List<Form>();
            Form[] before = OpenFormsNow();
            bool done = false;
            IDisposable expected = ExpectMessageBoxes();
            var closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    Thread.Sleep(50);
                    Form box = OpenFormsNow().FirstOrDefault(f => !(f is MainForm) && !before.Contains(f) && !closed.Contains(f)
                        && f.TopLevel && f.Visible && f.IsHandleCreated);
                    if (box == null) continue;
                    closed.Add(box);
                    lock (texts) texts.Add(BoxText(box));
                    try { box.BeginInvoke(new Action(box.Close)); } catch (InvalidOperationException) { }
                }
            });
            closer.IsBackground = true;
            closer.Start();
            try { step(); }
            finally
            {
                Volatile.Write(ref done, true);
                closer.Join(TimeSpan.FromSeconds(5));
                var waited = Stopwatch.StartNew();
                while (waited.Elapsed < TimeSpan.FromSeconds(10) && closed.Any(f => !f.IsDisposed && f.Visible)) Thread.Sleep(50);
                expected.Dispose();
            }
            Check();
            lock (texts) return texts.ToList();
        }

        public static string FreshAppData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mibezo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("AMS_APPDATA", dir);
            Environment.SetEnvironmentVariable("AMS_NO_FILEASSOC", "1");
            MIBEZO.Licensing.LicenseService.Invalidate();
            return dir;
        }

        /// <summary>
        /// A shown main window on the calling thread with a new model; the first-run licence
        /// notice it opens is answered with the free version.
        /// </summary>
        public static MainForm NewProject()
        {
            FreshAppData();
            var main = new MainForm(null);
            ShowMainWindow(main);
            Myglobals.TheFileIsChanged = 0;
            main.MakeNewFile(0);
            return main;
        }

        /// <summary>
        /// Shows the main window on this thread as the program does; the first-run licence notice
        /// it opens is answered from another thread. True when a notice was answered.
        /// </summary>
        public static bool ShowMainWindow(MainForm main)
        {
            bool shown = false, answered = false;
            var closer = new Thread(() => answered = AnswerStartupNotice(() => Volatile.Read(ref shown)));
            closer.IsBackground = true;
            closer.Start();
            main.Show();
            Volatile.Write(ref shown, true);
            closer.Join();
            Application.DoEvents();
            return answered;
        }

        /// <summary>
        /// Answers the first-run licence notice a starting main window shows with the free version,
        /// until <paramref name="shown"/> tells the window is shown (at most a minute). True when a
        /// notice was answered.
        /// </summary>
        public static bool AnswerStartupNotice(Func<bool> shown)
        {
            bool answered = false;
            var waited = Stopwatch.StartNew();
            while (!shown() && waited.Elapsed < TimeSpan.FromMinutes(1))
            {
                Form notice = OpenFormsNow().OfType<StartupTrialDialog>().FirstOrDefault(f => f.Visible && IsReady(f));
                if (notice != null)
                    try
                    {
                        notice.BeginInvoke(new Action(notice.Controls.OfType<Button>().First(c => c.Text.StartsWith("Continue")).PerformClick));
                        answered = true;
                    }
                    catch (InvalidOperationException) { }
                Thread.Sleep(notice != null ? 500 : 50);
            }
            return answered;
        }

        /// <summary>
        /// Runs <paramref name="open"/>, which shows a modal dialog of type T; while it is open
        /// <paramref name="work"/> runs on it and the dialog is closed with OK or Cancel.
        /// </summary>
        public static void AnswerDialog<T>(Action open, Action<T> work, bool ok) where T : Form
        {
            bool answered = false;
            Exception failed = null;
            var answer = new Thread(() =>
            {
                T form = WaitForForm<T>(f => f.Visible);
                if (form == null) return;
                try
                {
                    form.Invoke(new Action(() =>
                    {
                        try { work(form); }
                        finally { form.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel; }
                    }));
                    answered = true;
                }
                catch (Exception ex) { failed = ex; }
            });
            answer.IsBackground = true;
            answer.Start();
            open();
            Assert.True(answer.Join(Remaining()), "the dialog was not answered");
            if (failed != null) throw new Exception("answering the dialog failed", failed);
            Assert.True(answered, "the dialog did not open");
        }

        /// <summary>
        /// Runs the menu command that opens a property-grid dialog; while it is open the draft
        /// the grid shows is edited and the dialog is closed with OK or Cancel.
        /// </summary>
        public static void MenuDialog<T>(MainForm main, Action<T> edit, bool ok, params string[] path) where T : class
        {
            AnswerDialog<SectionPropertyGridForm>(() => Menu(main, path),
                form => edit((T)form.Controls.OfType<PropertyGrid>().Single().SelectedObject), ok);
        }

        /// <summary>
        /// Define > PushOver Options, OK: the pattern pushed along X at the control joint, with an
        /// Mp accuracy of 100 %.
        /// </summary>
        public static void PushOverOptions(MainForm main, string pattern, int controlJoint, double maxDisplacement, int maxSteps, int hingeIterations)
        {
            MenuDialog<PushOverOptionsPropertyModel>(main, o =>
            {
                o.Run = true;
                o.LoadPattern = pattern;
                o.ControlJoint = controlJoint;
                o.Direction = PushOverDirection.X;
                o.MaxDisplacement = maxDisplacement;
                o.MaxSteps = maxSteps;
                o.HingeIterations = hingeIterations;
                o.MpAccuracy = 100;
            }, true, "Define", "PushOver Options...");
        }

        /// <summary>
        /// A concrete portal on the open model: 4 m columns 400 x 400 and a 6 m beam 300 x 500
        /// (fc 25, bars fy 400) on <paramref name="bases"/>, <paramref name="load"/> N/m on the beam
        /// in the pattern and one design combination, 1.5 x that pattern.
        /// </summary>
        public static void ConcretePortal(AMSAPI api, double density, SupportType bases, string pattern, string patternType, double load)
        {
            int mat = api.EnsureMaterial("C25-P", 25000, 0.2, density, 400, 500);
            int steel = api.EnsureMaterial("S400-P", 200000, 0.3, 7.85, 400, 500);
            var concrete = MaterialStoreAccess.EnsureMaterial(mat);
            concrete.MType = (int)MIBEZO.Classes.MaterialKind.Concrete;
            concrete.fc = 25;
            var rebar = MaterialStoreAccess.EnsureMaterial(steel);
            rebar.MType = (int)MIBEZO.Classes.MaterialKind.Steel;
            rebar.MinYeildFy = 400;
            rebar.Elastisity = 200000;
            int ordinal = Enumerable.Range(1, steel).Count(m => MaterialStoreAccess.EnsureMaterial(m).MType == 0);
            int beamSec = api.EnsureFrameSection("B300x500-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.5, Width = 0.3 }, mat);
            int colSec = api.EnsureFrameSection("C400x400-P", FrameSectionShape.Rect, new FrameSectionDimensions { Depth = 0.4, Width = 0.4 }, mat);
            foreach (int k in new[] { beamSec, colSec })
            {
                var sec = SectionStoreAccess.EnsureSection(k);
                sec.DesignType = k == beamSec ? 2 : 1;
                sec.RebarMaterial1 = ordinal; sec.RebarMaterial2 = ordinal;
                sec.CoverTop = 50; sec.CoverBottom = 50; sec.ClearCover = 40;
                sec.LongitudinalBarSize = 16; sec.CornerBarSize = 16; sec.ConfinementBarSize = 10;
            }
            int pat = api.EnsureLoadPattern(pattern, patternType);
            int j1 = api.AddJoint(0, 0, 0, 0.01, false), j2 = api.AddJoint(0, 0, 4, 0.01, false);
            int j3 = api.AddJoint(6, 0, 4, 0.01, false), j4 = api.AddJoint(6, 0, 0, 0.01, false);
            api.AddFrame(j1, j2, colSec); int beam = api.AddFrame(j2, j3, beamSec); api.AddFrame(j4, j3, colSec);
            api.SetSupport(j1, bases); api.SetSupport(j4, bases);
            api.AddFrameUniformLoadProjected(beam, pat, load, ShellLoadDirectionKind.Gravity);
            // Members span joint to joint.
            for (int f = 1; f <= api.FrameCount; f++)
            {
                StructuralModelAnalysisBridge.SetFrameRigidzonefactor(f, 0);
                StructuralModelMutationService.CommitFrame(f);
            }
            var combo = LoadsStoreAccess.EnsureLoadCombination(1);
            combo.Name = "COMB1-P";
            combo.NumberRow = 1;
            combo.LoadName[1] = pattern;
            combo.ScaleFactor[1] = 1.5;
            LoadsCombination.Number = 1;
        }

        /// <summary>
        /// The open forms, read again when the UI thread opens or closes one while another thread
        /// reads them.
        /// </summary>
        public static Form[] OpenFormsNow()
        {
            while (true)
            {
                try { return Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { }
                catch (ArgumentOutOfRangeException) { }
            }
        }

        static readonly PropertyInfo formLoaded = typeof(Form).GetProperty("IsLoaded", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// True once the form can be worked: its handle exists and its Load has run (under Mono a
        /// shown dialog raises Load from its message loop, so work posted to it early would come
        /// first).
        /// </summary>
        public static bool IsReady(Form f)
        {
            return f.IsHandleCreated && !f.IsDisposed && (formLoaded == null || (bool)formLoaded.GetValue(f));
        }

        /// <summary>The open form of type T once it can be worked (null after 30 s).</summary>
        public static T WaitForForm<T>(Func<T, bool> which = null) where T : Form
        {
            var waited = Stopwatch.StartNew();
            while (waited.Elapsed < TimeSpan.FromSeconds(30))
            {
                Check();
                T form = OpenFormsNow().OfType<T>().FirstOrDefault(f => IsReady(f) && (which == null || which(f)));
                if (form != null) return form;
                Thread.Sleep(50);
            }
            return null;
        }

        /// <summary>The main menu item at the caption path (e.g. "Define", "Load Cases...").</summary>
        public static ToolStripMenuItem MenuItem(MainForm main, params string[] path)
        {
            ToolStripItemCollection items = main.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string caption in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(m => m.Text == caption);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Clicks the menu item at the caption path; work a command defers to the message loop
        /// (e.g. the undo step of a delete) runs.
        /// </summary>
        public static void Menu(MainForm main, params string[] path)
        {
            MenuItem(main, path).PerformClick();
            Application.DoEvents();
            Check();
        }

        /// <summary>
        /// Runs f on the control's UI thread and returns its result; fails when the thread does
        /// not answer within the test's time.
        /// </summary>
        public static T OnUi<T>(Control control, Func<T> f)
        {
            IAsyncResult call = control.BeginInvoke(f);
            if (!call.AsyncWaitHandle.WaitOne(Remaining()))
                throw new TimeoutException("the UI thread of " + control.GetType().Name + " did not answer in time");
            T result = (T)control.EndInvoke(call);
            Check();
            return result;
        }
    }

    /// <summary>
    /// One main window shown on its own STA thread, as the analysis and the designers find it
    /// through Application.OpenForms; the first-run licence notice is answered with the free
    /// version. Disposing it leaves no analysed model or diagram to the tests that follow.
    /// </summary>
    public class MainWindowFixture : IDisposable
    {
        public MainForm Main;
        readonly Thread ui;
        string threadError;
        readonly ThreadExceptionEventHandler onError;

        public MainWindowFixture()
        {
            TestEnvironment.FreshAppData();
            var shown = new ManualResetEventSlim();
            onError = (s, e) => threadError = threadError ?? e.Exception.ToString();
            ui = new Thread(() =>
            {
                Main = new MainForm(null);
                Main.Shown += (s, e) => shown.Set();
                // Under Mono the loop can outlive a main window disposed without a close.
                Main.Disposed += (s, e) => Application.ExitThread();
                // An error in the window's loop fails the test; without a handler Mono closes every window.
                Application.ThreadException += onError;
                TestEnvironment.KeepAwake();
                Application.Run(Main);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            TestEnvironment.AnswerStartupNotice(() => shown.IsSet);
            if (shown.IsSet) return;
            TestEnvironment.CloseWindow(Main, ui);
            Assert.True(false, "the main window was not shown");
        }

        public T Do<T>(Func<T> f) { return TestEnvironment.OnUi(Main, f); }

        public void Dispose()
        {
            try { Do(() => { Main.ApiUnlockModelForEdit(); Myglobals.DrawDiagram = 0; new AMSAPI(Main).CleanModel(); return 0; }); } catch { }
            bool closed = TestEnvironment.CloseWindow(Main, ui);
            Myglobals.IfAnalysis = 0;
            Myglobals.StructureIsBlocked = 0;
            MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBase = null;
            MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanOverlay = null;
            Application.ThreadException -= onError;
            Assert.True(threadError == null, "the main window's thread failed: " + threadError);
            Assert.True(closed, "the main window did not close: " + TestEnvironment.CloseFailure);
        }
    }
}
