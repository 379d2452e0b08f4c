using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MIBEZO.Core.Model;
using MIBEZO.Licensing;

namespace MIBEZO
{
    /// <summary>
    /// The Analyze command: save the model for analysis, run the analysis engine and load the
    /// results it wrote. The add-in API run and the --analyze-headless run use the same steps.
    /// </summary>
    public partial class MainForm
    {
        /// <summary>
        /// Runs the analysis for the add-in API. Returns 1 when results were produced, 2 when the
        /// solve ran without frame results, 0 when it did not run.
        /// </summary>
        public int ApiRunAnalysis()
        {
            string message;
            try { return RunAnalysisCore(out message); }
            finally { EndProgress(); }
        }

        /// <summary>
        /// The main window's Analyze command. An analysed model is unlocked first, so the command
        /// always solves again; progress is shown in the status bar.
        /// </summary>
        public void RunAnalysisCommand()
        {
            if (Myglobals.IfAnalysis == 1 || Myglobals.StructureIsBlocked == 1) ApiUnlockModelForEdit();
            string message;
            int outcome;
            BeginProgress("Saving the model for analysis");
            try
            {
                outcome = RunAnalysisCore(out message);
                UpdateProgress(100, "Done");
            }
            finally
            {
                EndProgress();
            }
            if (outcome != 1 && message != null)
                MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            RefreshView();
        }

        /// <summary>
        /// Checks, saves (a licensed user saves the project itself; otherwise the model goes to a
        /// sealed session copy), runs the engine, then loads the results file it wrote. Returns
        /// 1, 2 or 0 as <see cref="ApiRunAnalysis"/>; message says why a run did not complete.
        /// </summary>
        int RunAnalysisCore(out string message)
        {
            message = null;
            if (!FreeVersionLimit.CheckBeforeAnalysis(Program.HeadlessAnalyze))
            {
                message = FreeVersionLimit.BlockedMessage(FreeVersionLimit.ModelHeight());
                return 0;
            }
            if (Loads.Number < 1 && LoadsCase.Number < 1)
            {
                message = "The model has no load pattern or load case to analyse.";
                return 0;
            }

            bool saved;
            if (License.CanSaveOrExport() && !SessionProjectStore.IsSessionPath(Myglobals.TheFileName))
            {
                SaveProjectFile(0);
                saved = theSaveIsDone == 1;
            }
            else saved = SessionProjectStore.ResaveForAnalysis(this);
            if (!saved)
            {
                message = "The model could not be saved for analysis, so the analysis did not run.";
                return 0;
            }

            UpdateProgress(10, "Analysis");
            string resultsPath = ResultsFilePath(Myglobals.TheFileName);
            DateTime started = DateTime.Now.AddSeconds(-2);
            new AnalysisModel().AnalysisRun();

            // Only a results file written by this run counts. The pre-analysis check stops the
            // run before anything is written and reports the reason itself (message box, or the
            // PRECHECK_ABORT line of the diagnostics log in silent runs), so no message is added.
            if (!File.Exists(resultsPath) || File.GetLastWriteTime(resultsPath) < started)
                return 0;
            UpdateProgress(95, "Loading results");
            AnalysisModel.LoadResaults();
            Myglobals.IfAnalysis = 1;
            Myglobals.StructureIsBlocked = 1;
            FrameAnalysisResultsCache cache = StructuralModelAnalysisBridge.FrameResults;
            if (cache == null || cache.ResultValue1 == null)
            {
                message = "The solver ran but produced no frame results.";
                return 2;
            }
            return 1;
        }

        /// <summary>The results file the engine writes next to the project: the extension is replaced by "Results".</summary>
        static string ResultsFilePath(string projectPath)
        {
            int dot = projectPath.LastIndexOf(".");
            return dot < 0 ? projectPath + "Results" : projectPath.Replace(projectPath.Substring(dot), "Results");
        }

        /// <summary>
        /// --analyze-headless: opens the start-up project, analyses it with no UI, writes
        /// %TEMP%\AMS_headless_result.txt and ends the process (exit code 0 when results were
        /// produced, 1 otherwise). Does nothing in a normal start.
        /// </summary>
        void RunHeadlessAnalysisIfRequested()
        {
            if (!Program.HeadlessAnalyze) return;
            DateTime started = DateTime.Now;
            string diagPath = Path.Combine(Path.GetTempPath(), "AMS_analysis_diag.txt");
            long diagStart = File.Exists(diagPath) ? new FileInfo(diagPath).Length : 0L;
            string status, message = null;
            int outcome = 0;
            try
            {
                if (string.IsNullOrEmpty(startupProjectPath) || !File.Exists(startupProjectPath))
                    status = "NO_PROJECT";
                else
                {
                    OpenProjectFile(1, startupProjectPath);
                    if (string.IsNullOrEmpty(Myglobals.TheFileName)) status = "OPEN_FAILED";
                    else
                    {
                        outcome = RunAnalysisCore(out message);
                        status = outcome == 1 ? "OK" : outcome == 2 ? "NO_FRAME_RESULTS" : "NOT_RUN";
                    }
                }
            }
            catch (Exception ex)
            {
                status = "EXCEPTION";
                message = ex.ToString();
            }

            // The engine logs a pre-analysis stop as "PRECHECK_ABORT <reason>"; the log is
            // rewritten at the start of a run, so a shorter log is read from its beginning.
            try
            {
                if (outcome != 1 && File.Exists(diagPath))
                {
                    string log = File.ReadAllText(diagPath);
                    int at = log.IndexOf("PRECHECK_ABORT ", log.Length < diagStart ? 0 : (int)diagStart, StringComparison.Ordinal);
                    if (at < 0) at = log.IndexOf("PRECHECK_ABORT ", StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        status = "PRECHECK_ABORT";
                        message = log.Substring(at + 15).Split('\r', '\n')[0].Trim();
                    }
                }
            }
            catch { }
            if (status == "NOT_RUN" && message == null) message = "The analysis stopped before it wrote results.";

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AMS_HEADLESS_RESULT " + DateTime.Now.ToString("o"));
            sb.AppendLine("status=" + status);
            sb.AppendLine("project=" + startupProjectPath);
            if (outcome != 0)
            {
                sb.AppendLine("results=" + ResultsFilePath(Myglobals.TheFileName));
                sb.AppendLine("joints=" + StructuralModelAnalysisBridge.GetJointCount());
                sb.AppendLine("frames=" + StructuralModelAnalysisBridge.GetFrameCount());
                sb.AppendLine("cases=" + Globals.CasesNumberAll);
            }
            sb.AppendLine("seconds=" + (DateTime.Now - started).TotalSeconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            if (message != null) sb.AppendLine("MESSAGE " + message);
            sb.AppendLine(outcome == 1 ? "EXIT OK" : "EXIT ABORT");
            try { File.WriteAllText(Path.Combine(Path.GetTempPath(), "AMS_headless_result.txt"), sb.ToString()); }
            catch { }
            Environment.Exit(outcome == 1 ? 0 : 1);
        }
    }
}
