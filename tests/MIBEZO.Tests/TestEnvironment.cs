using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIBEZO.Tests
{
    /// <summary>Points the program's per-user state (licence, trial, clock stamp) at a fresh folder.</summary>
    static class TestEnvironment
    {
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
            var closer = new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    Form notice = OpenFormsNow().OfType<StartupTrialDialog>().FirstOrDefault(f => f.IsHandleCreated);
                    if (notice != null)
                    {
                        notice.BeginInvoke(new Action(notice.Controls.OfType<Button>().First(c => c.Text.StartsWith("Continue")).PerformClick));
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
            closer.IsBackground = true;
            closer.Start();
            main.Show();
            closer.Join(12000);
            Application.DoEvents();
            Myglobals.TheFileIsChanged = 0;
            main.MakeNewFile(0);
            return main;
        }
        /// <summary>
        /// Runs <paramref name="open"/>, which shows a modal dialog of type T; while it is open
        /// <paramref name="work"/> runs on it and the dialog is closed with OK or Cancel.
        /// </summary>
        public static void AnswerDialog<T>(Action open, Action<T> work, bool ok) where T : Form
        {
            bool answered = false;
            var answer = new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    var form = OpenFormsNow().OfType<T>().FirstOrDefault();
                    if (form != null && form.IsHandleCreated)
                    {
                        form.Invoke(new Action(() =>
                        {
                            work(form);
                            form.DialogResult = ok ? DialogResult.OK : DialogResult.Cancel;
                        }));
                        answered = true;
                        return;
                    }
                    Thread.Sleep(100);
                }
            });
            answer.IsBackground = true;
            answer.Start();
            open();
            answer.Join(12000);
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

        /// <summary>The open form of type T once it can be invoked (null after 30 s).</summary>
        public static T WaitForForm<T>(Func<T, bool> which = null) where T : Form
        {
            for (int i = 0; i < 300; i++)
            {
                T form = OpenFormsNow().OfType<T>().FirstOrDefault(f => f.IsHandleCreated && (which == null || which(f)));
                if (form != null) return form;
                Thread.Sleep(100);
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

        public MainWindowFixture()
        {
            TestEnvironment.FreshAppData();
            var shown = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Main = new MainForm(null);
                Main.Shown += (s, e) => shown.Set();
                Application.Run(Main);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            for (int i = 0; i < 150; i++)
            {
                Form notice = TestEnvironment.OpenFormsNow().FirstOrDefault(f => f is StartupTrialDialog && f.IsHandleCreated);
                if (notice != null)
                {
                    notice.Invoke(new Action(notice.Controls.OfType<Button>().First(b => b.Text.StartsWith("Continue")).PerformClick));
                    break;
                }
                Thread.Sleep(100);
            }
            Assert.True(shown.Wait(60000), "the main window was not shown");
        }

        public T Do<T>(Func<T> f) { return (T)Main.Invoke(f); }

        public void Dispose()
        {
            try { Main.Invoke(new Action(() => { Main.ApiUnlockModelForEdit(); Myglobals.DrawDiagram = 0; new AMSAPI(Main).CleanModel(); })); } catch { }
            try { Main.BeginInvoke(new Action(Main.Close)); } catch { }
            ui.Join(10000);
            Myglobals.IfAnalysis = 0;
            Myglobals.StructureIsBlocked = 0;
            MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanBase = null;
            MIBEZO.Classes.ViewHosting.ViewRenderTargets.PlanOverlay = null;
        }
    }
}
