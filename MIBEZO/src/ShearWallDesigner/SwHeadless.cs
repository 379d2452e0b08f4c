/*
 * Runs two headless jobs on request through environment variables, writing each job's results to a
 * text file. RunIfRequested first calls the scheme-save probe and discards its failures. Then,
 * only when AMS_SW_OUT names a path, it runs the three self-tests, totals their failure counts,
 * and designs the shared model in ordinary and then special mode, with a report and a pier model
 * test after each; everything is written as UTF-8. The probe reads its own path and mode variables
 * and lists the schemes and their files. Depending on the mode, it then inspects AddIns menu state
 * through reflection, or deletes scheme files and calls the project save to see what that
 * rebuilds.
 */
using System;
using System.IO;
using System.Text;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>
    /// Headless entry points, driven by environment variables.
    /// </summary>
    public static class SwHeadless
    {
        public static void RunIfRequested()
        {
            // Scheme-save probe first; its errors are swallowed
            try { RunSchemeSaveTest(); } catch { }
            string outPath = Environment.GetEnvironmentVariable("AMS_SW_OUT");
            // Without this variable nothing is computed or written.
            if (string.IsNullOrEmpty(outPath)) return;
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine(SwSelfTest.Run(out int n1));
                sb.AppendLine(SwDetailingSelfTest.Run(out int n2));
                sb.AppendLine(SwPierSelfTest.RunPure(out int n4));
                // Totals the pure tests only; the per-mode pier model failures are reported on
                // their own lines below.
                sb.AppendLine("SELF-TEST FAILURES TOTAL: " + (n1 + n2 + n4));
                // Design the model in both modes
                foreach (var mode in new[] { SwDesignMode.OrdinaryCh11, SwDesignMode.SpecialCh18 })
                {
                    // Sets the shared model's mode before each run; after the loop the mode stays
                    // at SpecialCh18.
                    SwModel.Prefs.Mode = mode;
                    // The returned count is printed as the number of piers.
                    int pw = SwModel.Run(null);
                    sb.AppendLine("=================== MODEL DESIGN, mode " + mode + ", piers: " + pw);
                    sb.AppendLine(SwModel.Report());
                    sb.AppendLine(SwPierSelfTest.RunModel(out int n5));
                    sb.AppendLine("PIER WINDOW MODEL TEST FAILURES (" + mode + "): " + n5);
                }
            }
            catch (Exception e)
            {
                // Lines written before the failure stay in the report, and the remaining tests and
                // modes are skipped.
                sb.AppendLine("EXCEPTION: " + e);
            }
            // This call is outside the try, so the file is written even after an exception; an
            // unwritable path throws out of this method.
            File.WriteAllText(outPath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Headless probe. AMS_SCHEME_SAVE_TEST is the output path; AMS_SCHEME_SAVE_MODE selects what runs (default "report"):
        /// report  : list the schemes with their temporary and real files
        /// addins  : log the AddIns menu state across refresh, close and enable/disable
        /// wipe    : delete the files in TempFiles, report, then call SaveProjectFile(0) and report again
        /// wipeall : also delete the real scheme files before saving
        /// </summary>
        static void RunSchemeSaveTest()
        {
            string outPath = Environment.GetEnvironmentVariable("AMS_SCHEME_SAVE_TEST");
            if (string.IsNullOrEmpty(outPath)) return;
            // Lowercased, so the mode is case-insensitive; an unrecognised mode runs only the
            // "before" listing.
            string mode = (Environment.GetEnvironmentVariable("AMS_SCHEME_SAVE_MODE") ?? "report").ToLowerInvariant();
            var sb = new System.Text.StringBuilder();
            Action<string> report = tag =>
            {
                sb.AppendLine("-- " + tag + ": Schemes.Number=" + Schemes.Number + " Numberd=" + Schemes.Numberd + " file=" + Myglobals.TheFileName);
                // Scheme arrays are read from index 1 through Number.
                for (int i = 1; i <= Schemes.Number; i++)
                {
                    string t = Schemes.Direction[i], r = Schemes.DirectionReal[i];
                    // Each file shows its size in bytes, or MISSING if it does not exist; only the
                    // real path is printed in full.
                    sb.AppendLine("   [" + i + "] " + Schemes.Name[i] + " type=" + Schemes.Type[i] + " z=" + Schemes.ZorLevelValue[i] + " style=" + Schemes.Style[i] +
                        " | temp=" + (System.IO.File.Exists(t) ? new System.IO.FileInfo(t).Length + "B" : "MISSING") +
                        " | real=" + (System.IO.File.Exists(r) ? new System.IO.FileInfo(r).Length + "B" : "MISSING") + " (" + r + ")");
                }
            };
            try
            {
                sb.AppendLine("appdata=" + Myglobals.theApplicationData + " mode=" + mode);
                report("before");
                // AddIns menu and Define item state, read through reflection, across refresh, close and enable/disable
                if (mode == "addins")
                {
                    var mfa = MainForm.TryGetMainForm();
                    // NonPublic and Instance let the probe read private fields and call private
                    // methods of the form. A renamed member gives null here, and the outer catch
                    // records the resulting exception.
                    var fl = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
                    var top = (System.Windows.Forms.ToolStripMenuItem)typeof(MainForm).GetField("addInsMenu", fl).GetValue(mfa);
                    Func<string> st = () =>
                    {
                        var s = new System.Text.StringBuilder("top.Enabled=" + top.Enabled + " items:");
                        foreach (System.Windows.Forms.ToolStripItem i in top.DropDownItems)
                            s.Append(" [" + (i is System.Windows.Forms.ToolStripSeparator ? "sep" : i.Text) + "=" + i.Enabled + "]");
                        s.Append("  | Define.Enabled=" + ((System.Windows.Forms.ToolStripMenuItem)typeof(MainForm).GetField("defineToolStripMenuItem", fl).GetValue(mfa)).Enabled);
                        return s.ToString();
                    };
                    // Looks up the overload that takes no parameters and invokes it on the form.
                    Action<string> rf = n => typeof(MainForm).GetMethod(n, fl, null, Type.EmptyTypes, null).Invoke(mfa, null);
                    // Numbered snapshots are taken after each step, so the menu state can be
                    // compared across open, refresh, close and enable/disable.
                    sb.AppendLine("1 model open (after headless open):        " + st());
                    rf("RefreshAddInsMenu");
                    sb.AppendLine("2 + dynamic RefreshAddInsMenu (open):          " + st());
                    Myglobals.TheFileIsChanged = 0;
                    typeof(MainForm).GetMethod("MakeNewFile", fl).Invoke(mfa, new object[] { 1 });
                    sb.AppendLine("3 after close (MakeNewFile(1)):            " + st());
                    rf("RefreshAddInsMenu");
                    sb.AppendLine("4 + dynamic RefreshAddInsMenu (no model):      " + st());
                    typeof(MainForm).GetMethod("EnableDisable", fl).Invoke(mfa, new object[] { true });
                    sb.AppendLine("5 after EnableDisable(true) (model opened): " + st());
                    typeof(MainForm).GetMethod("EnableDisable", fl).Invoke(mfa, new object[] { false });
                    sb.AppendLine("6 after EnableDisable(false):              " + st());
                }
                if (mode == "wipe" || mode == "wipeall")
                {
                    // Every file in TempFiles is deleted. If the folder does not exist, GetFiles
                    // throws and the outer catch ends the probe before the save.
                    foreach (string file in System.IO.Directory.GetFiles(Myglobals.theApplicationData + "/TempFiles/")) System.IO.File.Delete(file);
                    if (mode == "wipeall")
                        for (int i = 1; i <= Schemes.Number; i++)
                            if (System.IO.File.Exists(Schemes.DirectionReal[i])) System.IO.File.Delete(Schemes.DirectionReal[i]);
                    report("after wipe (" + mode + ")");
                    var f = MainForm.TryGetMainForm();
                    // The save has its own try so that a throwing save is recorded and the "after
                    // save" listing still runs.
                    try
                    {
                        f.SaveProjectFile(0);
                        sb.AppendLine("SaveProjectFile(0) returned normally");
                    }
                    catch (Exception e)
                    {
                        sb.AppendLine("SaveProjectFile(0) THREW: " + e.GetType().Name + ": " + e.Message);
                    }
                    report("after save");
                }
            }
            catch (Exception e)
            {
                sb.AppendLine("EXCEPTION: " + e);
            }
            // Written even when an exception was caught.
            File.WriteAllText(outPath, sb.ToString(), Encoding.UTF8);
        }
    }
}
