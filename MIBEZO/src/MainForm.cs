using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// The program's main window. Program.Main runs it with the project path given on the
    /// command line (or null); the model, menus and document views are held in its partial files.
    /// </summary>
    public partial class MainForm : Form
    {
        readonly string startupProjectPath;

        public MainForm(string startupProjectPath)
        {
            this.startupProjectPath = startupProjectPath;
            Name = "MainForm";
            Text = "MIBEZO";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1280, 800);
            IsMdiContainer = false;
            Myglobals.LoadOptions();
            // The plan's bar-group queries read slot 0 of BarG from the start, as after ClearModel.
            BarG[0] = new BarsG();
            InitializeMainWindow();
            InitializeMainMenu();
            Shown += (s, e) =>
            {
                RunHeadlessAnalysisIfRequested();
                ShowStartupLicenceNotice();
                OpenStartupProject();
                E2kExporter.RunHeadlessIfRequested();
                ResetUndoHistory();
            };
        }

        /// <summary>The open main window, or null when none is open.</summary>
        public static MainForm TryGetMainForm()
        {
            foreach (Form f in Application.OpenForms)
                if (f is MainForm mf && !mf.IsDisposed) return mf;
            return null;
        }
    }
}
