/*
 * Starts the desktop application. It parses command-line switches, prepares process-wide settings,
 * and may refuse a headless run or run a diagnostic routine; otherwise it opens MainForm with a
 * project path resolved from the arguments. Main sets the shared HeadlessAnalyze flag first,
 * because ResolveStartupProjectPath reads it to decide whether to rebuild split paths. The working
 * directory and browser emulation are set before any form exists. File association is registered
 * only outside headless, build-folder and override runs. Diagnostic switches either print and
 * return or exit with a status code before the GUI starts.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Linq;

namespace MIBEZO
{
    static class Program
    {
        /// <summary>
        /// Set by Main when --analyze-headless appears, and read by ResolveStartupProjectPath, so
        /// it must be set before path resolution runs.
        /// </summary>
        public static bool HeadlessAnalyze;

        /// <summary>Sets IE11 browser emulation for this executable.</summary>
        static void EnsureBrowserEmulationIE11()
        {
            try
            {
                // The registry value name is the executable file name only, not its full path, so
                // any executable with the same file name shares this setting.
                string exe = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    if (key == null) return;
                    var current = key.GetValue(exe);
                    // Writes only when the value is missing, is not a DWORD, or differs, so
                    // repeated starts leave a matching value alone.
                    if (!(current is int) || (int)current != 11001)
                        key.SetValue(exe, 0x2AF9, Microsoft.Win32.RegistryValueKind.DWord); // 11001 = IE11
                }
            }
            catch { }
        }

        [STAThread]
        static void Main(string[] args)
        {
            if (args != null)
            {
                foreach (string a in args)
                {
                    // The switch is matched ignoring case and may appear anywhere in the argument
                    // list.
                    if (string.Equals(a, "--analyze-headless", StringComparison.OrdinalIgnoreCase))
                    {
                        HeadlessAnalyze = true;
                        try { Environment.SetEnvironmentVariable("AMS_HEADLESS", "1"); } catch { }
                        // A refused license ends the process with exit code 3. Before that, a
                        // result file in the temp folder reports the refusal with a status line
                        // and an EXIT ABORT marker.
                        if (!License.AllowHeadlessAnalyze())
                        {
                            string refusedMsg = License.HeadlessRefusedMessage();
                            try { Console.Error.WriteLine(refusedMsg); } catch { }
                            try
                            {
                                string refusedOut =
                                    "AMS_HEADLESS_RESULT " + DateTime.Now.ToString("o") + Environment.NewLine +
                                    "status=LICENSE_HEADLESS_REFUSED" + Environment.NewLine +
                                    "MESSAGE " + refusedMsg + Environment.NewLine +
                                    "EXIT ABORT" + Environment.NewLine;
                                File.WriteAllText(Path.Combine(Path.GetTempPath(), "AMS_headless_result.txt"), refusedOut);
                            }
                            catch { }
                            Environment.Exit(3);
                        }

                        try
                        {
                            // The heartbeat records the start time and all arguments joined by " |
                            // ". For example, arguments a and b give args=[a | b], which shows the
                            // process reached this point even if no analysis result follows.
                            string heartbeat =
                                "AMS_HEADLESS_RESULT heartbeat main " + DateTime.Now.ToString("o") + Environment.NewLine +
                                "args=[" + string.Join(" | ", args ?? new string[0]) + "]" + Environment.NewLine;
                            File.WriteAllText(Path.Combine(Path.GetTempPath(), "AMS_headless_result.txt"), heartbeat);
                            // Cũng ghi ra file lặp (phòng double-instance xoá mất result file).
                            File.WriteAllText(@"C:\Users\talravex\Documents\AMSCURSOR\AMS\_auto_oop_last.txt", heartbeat);
                        }
                        catch { }
                    }
                }
            }

            // These steps run before MainForm is constructed at the end of Main, so the form
            // starts with the executable folder as its working directory.
            EnsureApplicationWorkingDirectory();
            EnsureBrowserEmulationIE11();
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // The application culture is forced to en-US, so number and date formatting do not
            // follow the user's regional settings.
            System.Windows.Forms.Application.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            string exePath = System.Windows.Forms.Application.ExecutablePath ?? "";
            // Registration is skipped for headless runs and when the executable path contains any
            // of the listed folder markers. It is also skipped when AMS_APPDATA has any non-empty
            // value, or when AMS_NO_FILEASSOC is exactly "1".
            bool skipStartupRegistryWrite =
                HeadlessAnalyze ||
                exePath.IndexOf("AMS_frame_exp", StringComparison.OrdinalIgnoreCase) >= 0 ||
                exePath.IndexOf("\\_ovn\\", StringComparison.OrdinalIgnoreCase) >= 0 ||
                exePath.IndexOf("\\obj\\", StringComparison.OrdinalIgnoreCase) >= 0 ||
                !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("AMS_APPDATA"));
            if (Environment.GetEnvironmentVariable("AMS_NO_FILEASSOC") == "1")
                skipStartupRegistryWrite = true;
            if (!skipStartupRegistryWrite)
                AmsFileAssociation.EnsureRegistered();
            // Resolved before the second headless license check, so the log written just below can
            // record the path and whether that file exists.
            string startupProjectPath = ResolveStartupProjectPath(args);
            if (HeadlessAnalyze)
            {
                try
                {
                    File.AppendAllText(@"C:\Users\talravex\Documents\AMSCURSOR\AMS\_auto_oop_last.txt",
                        "resolvedPath=" + (startupProjectPath ?? "(null)") + Environment.NewLine +
                        "exists=" + (startupProjectPath != null && File.Exists(startupProjectPath)) + Environment.NewLine);
                }
                catch { }

                // The license is checked again here, with the same refusal output and the same
                // exit code 3 as in the argument loop.
                if (!License.AllowHeadlessAnalyze())
                {
                    string refusedMsg2 = License.HeadlessRefusedMessage();
                    try { Console.Error.WriteLine(refusedMsg2); } catch { }
                    try
                    {
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "AMS_headless_result.txt"),
                            "AMS_HEADLESS_RESULT " + DateTime.Now.ToString("o") + Environment.NewLine +
                            "status=LICENSE_HEADLESS_REFUSED" + Environment.NewLine +
                            "MESSAGE " + refusedMsg2 + Environment.NewLine +
                            "EXIT ABORT" + Environment.NewLine);
                    }
                    catch { }
                    Environment.Exit(3);
                }
            }
            if (args != null)
            {
                foreach (string a in args)
                {
                    // Only integers above 1 are accepted. For example, --mesh-ab=4 sets the
                    // override to 4, while --mesh-ab=1 or --mesh-ab=x leave it unchanged.
                    if (a.StartsWith("--mesh-ab=", StringComparison.OrdinalIgnoreCase))
                    {
                        if (int.TryParse(a.Substring("--mesh-ab=".Length), out int ml) && ml > 1)
                            Core.Model.StructuralModelAnalysisBridge.MeshLinesAbOverride = ml;
                    }
                    // Arguments are handled in order, so the first diagnostic switch that ends the
                    // process wins. --verify-shell writes its report to the temp folder and exits
                    // with 2 if any check failed, otherwise 0.
                    if (string.Equals(a, "--verify-shell", StringComparison.OrdinalIgnoreCase))
                    {
                        var res = Analysis.ShellStaticVerification.RunAll();
                        string rep = Analysis.ShellStaticVerification.FormatReport(res);
                        string path = Path.Combine(Path.GetTempPath(), "AMS_shell_verify.txt");
                        File.WriteAllText(path, rep);
                        Environment.Exit(res.Exists(c => !c.Pass) ? 2 : 0);
                    }
                    // This kernel switch and the two after it print their result to the console
                    // and return from Main, so no window is ever created.
                    if (string.Equals(a, "--kernel-m33-spring", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine(Analysis.ShellStaticVerification.RunTest3M33SpringSweep());
                        return;
                    }
                    if (string.Equals(a, "--kernel-frame-wall-join", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine(Analysis.ShellStaticVerification.RunTest3FrameWallJoin());
                        return;
                    }
                    if (string.Equals(a, "--kernel-wallonly-mesh", StringComparison.OrdinalIgnoreCase))
                    {
                        var s = Analysis.ShellStaticVerification.RunTest3WallOnlyMeshSweep();
                        Console.WriteLine(s);
                        return;
                    }
                    if (string.Equals(a, "--kernel-uy-mesh", StringComparison.OrdinalIgnoreCase))
                    {
                        var s = Analysis.ShellStaticVerification.RunTest3UyMeshSweep();
                        Console.WriteLine(s);
                        return;
                    }
                    // Unlike the other kernel switches, this one also saves its output to the temp
                    // folder and exits with code 0.
                    if (string.Equals(a, "--kernel-test3", StringComparison.OrdinalIgnoreCase))
                    {
                        var s = Analysis.ShellStaticVerification.RunTest3ProductClone();
                        string path = Path.Combine(Path.GetTempPath(), "AMS_kernel_test3.txt");
                        File.WriteAllText(path, s);
                        Console.WriteLine(s);
                        Environment.Exit(0);
                    }
                }
            }
            // Reached only when no switch ended the process; startupProjectPath may be null and is
            // passed to the form as it is.
            System.Windows.Forms.Application.Run(new MainForm(startupProjectPath));
        }

        /// <summary>
        /// Tries three sources in order and returns the first one that yields an existing file, as
        /// a full path, or null when none does.
        /// </summary>
        static string ResolveStartupProjectPath(string[] args)
        {
            // Headless STA/WebView2 command lines can lose quoted paths which contain
            // spaces. Reassemble the remainder after --analyze-headless before falling
            // back to the generic .Amsf scan.
            if (HeadlessAnalyze && args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (!string.Equals(args[i], "--analyze-headless", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (i + 1 < args.Length)
                    {
                        // Example: the arguments --analyze-headless, C:\My and Projects\a.Amsf
                        // join to C:\My Projects\a.Amsf. If that whole string is not a file,
                        // prefixes of growing length are tried, first C:\My alone and then both
                        // parts.
                        string joined = string.Join(" ", args, i + 1, args.Length - (i + 1)).Trim().Trim('"');
                        // No extension check is made in this headless branch; any existing file is
                        // accepted.
                        if (!string.IsNullOrEmpty(joined) && File.Exists(joined))
                            return Path.GetFullPath(joined);
                        for (int j = i + 1; j < args.Length; j++)
                        {
                            string part = string.Join(" ", args, i + 1, j - i).Trim().Trim('"');
                            if (File.Exists(part))
                                return Path.GetFullPath(part);
                        }
                    }
                    // Only the first --analyze-headless occurrence is examined, even if the path
                    // after it could not be found.
                    break;
                }
            }

            string path;
            if (TryFindProjectPath(args, out path))
                return path;

            // Headless / embedded STA hosts can strip args from Main() while still
            // known on the process command line.
            try
            {
                // Element 0 of the process arguments is the program itself, so it is dropped
                // before the same .Amsf scan runs again.
                var parts = System.Environment.GetCommandLineArgs();
                if (parts != null && parts.Length > 1)
                {
                    var subset = new string[parts.Length - 1];
                    Array.Copy(parts, 1, subset, 0, subset.Length);
                    string path2;
                    if (TryFindProjectPath(subset, out path2))
                        return path2;
                }
            }
            catch { /* best-effort */ }

            return null;
        }

        /// <summary>
        /// Returns true with the first argument that ends in .Amsf in any letter case and names an
        /// existing file, after trimming spaces and surrounding quotes. For example, "D:\p\x.AMSF"
        /// with quotes and a trailing space yields D:\p\x.AMSF.
        /// </summary>
        static bool TryFindProjectPath(string[] args, out string projectPath)
        {
            projectPath = null;
            if (args == null || args.Length == 0) return false;

            // Accept the first argument that looks like an existing .Amsf project even when:
            // - shell passed a different extension casing (.AMSF vs .Amsf)
            // - quotes were left around the path
            foreach (string raw in args)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                string cleaned = raw.Trim().Trim('"');
                if (!cleaned.EndsWith(".Amsf", StringComparison.OrdinalIgnoreCase)) continue;
                if (!File.Exists(cleaned)) continue;
                // If GetFullPath throws, the cleaned argument is returned unchanged and still
                // counts as found.
                try { projectPath = Path.GetFullPath(cleaned); }
                catch { projectPath = cleaned; }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Double-clicking an .Amsf sets the process working directory to the file's folder.
        /// The workspace relies on relative loki-js-workspace/3DModel paths, so restore the
        /// executable folder before any WebView2/navigation code runs.
        /// </summary>
        static void EnsureApplicationWorkingDirectory()
        {
            try
            {
                // If the folder is missing, the current directory stays unchanged; any exception
                // is ignored.
                string exePath = System.Windows.Forms.Application.ExecutablePath;
                if (string.IsNullOrEmpty(exePath)) return;
                string baseDir = Path.GetDirectoryName(exePath);
                if (!string.IsNullOrEmpty(baseDir) && Directory.Exists(baseDir))
                    Directory.SetCurrentDirectory(baseDir);
            }
            catch { }
        }
    }
}
