using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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
                    Form notice = Application.OpenForms.OfType<StartupTrialDialog>().FirstOrDefault(f => f.IsHandleCreated);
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
                    var form = Application.OpenForms.Cast<Form>().OfType<T>().FirstOrDefault();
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

        /// <summary>The open form of type T once it can be invoked (null after 30 s).</summary>
        public static T WaitForForm<T>(Func<T, bool> which = null) where T : Form
        {
            for (int i = 0; i < 300; i++)
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && (which == null || which(f)));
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
                Form notice = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is StartupTrialDialog && f.IsHandleCreated);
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
