/*
 * Starts the program's real entry point on its own STA thread and drives the first window and the
 * start-up notice from the test thread. Every UI action goes through Invoke or BeginInvoke because
 * the forms belong to that thread. WaitFor polls a probe every 100 ms for up to 600 tries, about a
 * minute, stops early once the UI thread ends, and returns null when nothing turns up. Any
 * exception from Main is kept in failure so that the test can assert on it rather than lose it on
 * a background thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MIBEZO.Tests
{
    public class StartTests
    {
        static T WaitFor<T>(Func<T> probe, Thread ui) where T : class
        {
            for (int i = 0; i < 600 && ui.IsAlive; i++)
            {
                T found = probe();
                if (found != null) return found;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void ProgramMainShowsTheMainWindowAndTheStartupNotice()
        {
            TestEnvironment.FreshAppData();
            // Main is looked up by reflection, whether it is public or not, in the assembly that
            // holds MainForm.
            MethodInfo main = typeof(MainForm).Assembly.GetType("MIBEZO.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Exception failure = null;
            var ui = new Thread(() =>
            {
                try { main.Invoke(null, new object[] { new string[0] }); }
                catch (Exception ex) { failure = ex; }
            });
            // Windows Forms needs a single-threaded apartment on the thread that runs the message
            // loop.
            ui.SetApartmentState(ApartmentState.STA);
            // As a background thread, a window that never closes cannot keep the test process
            // alive.
            ui.IsBackground = true;
            ui.Start();

            MainForm shown = null;
            try
            {
                shown = WaitFor(() =>
                {
                    MainForm mf = MainForm.TryGetMainForm();
                    // A form counts only once its handle exists and it is visible, so later Invoke
                    // calls have a handle to post to.
                    return mf != null && mf.IsHandleCreated && mf.Visible ? mf : null;
                }, ui);
                Assert.Null(failure);
                Assert.NotNull(shown);
                shown.BeginInvoke(new Action(TestEnvironment.KeepAwake));
                Assert.Equal("MainForm", shown.Name);
                Assert.NotNull(shown.MainMenuStrip);

                // Unlicensed with no trial yet: the start-up notice offers free use, the trial and activation.
                Form notice = WaitFor(() => TestEnvironment.OpenFormsNow().FirstOrDefault(f => f is StartupTrialDialog), ui);
                Assert.NotNull(notice);
                Button continueFree = notice.Controls.OfType<Button>().First(b => b.Text.StartsWith("Continue"));
                // The click runs on the notice's own thread through Invoke.
                notice.Invoke(new Action(continueFree.PerformClick));
                // WaitFor needs a reference type, so "gone" serves as a non-null marker once the
                // notice has closed.
                string gone = WaitFor(() => TestEnvironment.OpenFormsNow().Any(f => f is StartupTrialDialog) ? null : "gone", ui);
                Assert.Equal("gone", gone);
                Assert.Equal(MIBEZO.Licensing.TrialStatus.NotStarted, MIBEZO.Licensing.TrialStore.Evaluate(DateTime.UtcNow, false).Status);

                // The work the window posted when first shown (its views) is done before it is closed.
                shown.Invoke(new Action(() => { }));
                shown.BeginInvoke(new Action(shown.Close));
                // If WaitFor gives up, IsDisposed is read one last time before the comparison.
                Assert.Equal("closed", WaitFor(() => shown.IsDisposed ? "closed" : null, ui) ?? (shown.IsDisposed ? "closed" : "open"));
                Assert.Null(failure);
            }
            finally
            {
                // Cleanup runs only while the UI thread is still alive, for example after a failed
                // assert.
                if (ui.IsAlive) TestEnvironment.CloseWindow(shown, ui);
            }
        }
    }
}
