using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO
{
    /// <summary>
    /// Status strip, progress, log, docked and owned windows, the property panel, and the
    /// commands the add-in API (AMSAPI) hands on to the window.
    /// </summary>
    public partial class MainForm
    {
        // ---- Progress ----

        /// <summary>Shows the progress bar at 0 with the given status text.</summary>
        public void BeginProgress(string status)
        {
            if (toolStripProgressBar1 == null) return;
            toolStripProgressBar1.Minimum = 0;
            toolStripProgressBar1.Maximum = 100;
            toolStripProgressBar1.Value = 0;
            toolStripProgressBar1.Visible = true;
            anallyselbl1.Text = status ?? "";
            anallyselbl1.Visible = true;
            statusStrip1.Refresh();
        }

        /// <summary>Moves the progress bar to <paramref name="percent"/> (clamped to 0..100); a null status keeps the text.</summary>
        public void UpdateProgress(int percent, string status)
        {
            if (toolStripProgressBar1 == null) return;
            if (!toolStripProgressBar1.Visible) BeginProgress(status);
            toolStripProgressBar1.Value = Math.Max(toolStripProgressBar1.Minimum, Math.Min(toolStripProgressBar1.Maximum, percent));
            if (status != null) anallyselbl1.Text = status;
            statusStrip1.Refresh();
        }

        /// <summary>Hides the progress bar and its status text.</summary>
        public void EndProgress()
        {
            if (toolStripProgressBar1 == null) return;
            toolStripProgressBar1.Value = 0;
            toolStripProgressBar1.Visible = false;
            anallyselbl1.Text = "";
            anallyselbl1.Visible = false;
        }

        // ---- Log ----

        /// <summary>Messages logged in this session (add-ins and host).</summary>
        readonly List<string> logLines = new List<string>();

        /// <summary>Path of the add-in log file.</summary>
        public static string LogFilePath
        {
            get { return Path.Combine(AddInSettingsStore.Root, "AMS_addins.log"); }
        }

        /// <summary>
        /// Appends a line to the session log and the log file; warnings and errors are also shown
        /// in the status strip.
        /// </summary>
        public void Log(string message, LogLevel level)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + (message ?? "");
            lock (logLines) logLines.Add(line);
            System.Diagnostics.Debug.WriteLine(line);
            try
            {
                Directory.CreateDirectory(AddInSettingsStore.Root);
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
            catch { }
            if ((level == LogLevel.Warning || level == LogLevel.Error) && anallyselbl2 != null && !IsDisposed)
            {
                Action show = () =>
                {
                    anallyselbl2.Text = message ?? "";
                    anallyselbl2.Visible = true;
                };
                if (InvokeRequired) { try { BeginInvoke(show); } catch { } }
                else show();
            }
        }

        // ---- Views ----

        /// <summary>Redraws the plan, elevation and 3D views and every open GL view after a model change.</summary>
        public void RefreshView()
        {
            // Before the window exists there are no views to redraw.
            if (!IsHandleCreated) return;
            DROWcls d = new DROWcls();
            d.Render2d();
            d.Render3d();
            d.Renderelev();
            try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            try { DocumentViewService.RefreshAfterModelChange(); } catch { }
        }

        // ---- Docked, owned and modal windows ----

        Panel panelDock;
        Splitter splitterDock;

        /// <summary>Shows <paramref name="form"/> docked at the right side of the window.</summary>
        public void ShowDockForm(Form form)
        {
            if (form == null) return;
            if (panelDock == null)
            {
                panelDock = new Panel { Name = "panelDock", Dock = DockStyle.Right, Width = 320 };
                splitterDock = new Splitter { Dock = DockStyle.Right, Width = 4 };
                Controls.Add(splitterDock);
                Controls.Add(panelDock);
                // Docked panels lie outside the workspace, which fills what is left.
                panelWorkspace?.BringToFront();
            }
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            panelDock.Controls.Add(form);
            form.BringToFront();
            form.FormClosed += (s, e) =>
            {
                if (panelDock != null && panelDock.Controls.Count == 0)
                {
                    panelDock.Visible = false;
                    splitterDock.Visible = false;
                }
            };
            panelDock.Visible = true;
            splitterDock.Visible = true;
            form.Show();
        }

        readonly Dictionary<string, Form> ownedModelessForms = new Dictionary<string, Form>();

        /// <summary>
        /// Shows one modeless window per <paramref name="key"/>, owned by this window; a second call
        /// brings the open one to the front. <paramref name="onClosed"/> runs after it closes.
        /// </summary>
        public void ShowOwnedModelessForm(string key, Func<Form> create, Action onClosed)
        {
            Form open;
            if (key != null && ownedModelessForms.TryGetValue(key, out open) && open != null && !open.IsDisposed)
            {
                if (open.WindowState == FormWindowState.Minimized) open.WindowState = FormWindowState.Normal;
                open.Activate();
                return;
            }
            Form form = create == null ? null : create();
            if (form == null) return;
            if (key != null) ownedModelessForms[key] = form;
            form.FormClosed += (s, e) =>
            {
                if (key != null) ownedModelessForms.Remove(key);
                onClosed?.Invoke();
            };
            form.StartPosition = FormStartPosition.CenterParent;
            form.Show(this);
        }

        /// <summary>Shows an element property dialog modally over this window.</summary>
        public void ShowModalElementProperties(Form form)
        {
            if (form == null) return;
            using (form)
                form.ShowDialog(this);
        }

        // ---- Property panel ----

        Panel panelProperties;
        public PropertyGrid propertyGridMain;

        /// <summary>Shows <paramref name="selected"/> in the property panel at the right side.</summary>
        void ShowInPropertyPanel(object selected, int choice)
        {
            if (panelProperties == null)
            {
                panelProperties = new Panel { Name = "panelProperties", Dock = DockStyle.Right, Width = 300, Visible = false };
                propertyGridMain = new PropertyGrid { Name = "propertyGridMain", Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = true };
                propertyGridMain.PropertyValueChanged += (s, e) => { Myglobals.TheFileIsChanged = 1; RefreshView(); };
                panelProperties.Controls.Add(propertyGridMain);
                Controls.Add(panelProperties);
                panelWorkspace?.BringToFront();
            }
            Myglobals.PropertyGridchoice = choice;
            propertyGridMain.SelectedObject = selected;
            panelProperties.Visible = selected != null;
        }

        void HidePropertyPanel()
        {
            if (panelProperties == null) return;
            propertyGridMain.SelectedObject = null;
            panelProperties.Visible = false;
            Myglobals.PropertyGridchoice = 0;
        }

        /// <summary>Re-reads the link draw properties shown in the property panel.</summary>
        public void RefreshLinkPropertyGrid()
        {
            if (Myglobals.PropertyGridchoice == 26) propertyGridMain?.Refresh();
        }

        /// <summary>Re-reads the cable draw properties shown in the property panel.</summary>
        public void RefreshCablePropertyGrid()
        {
            if (Myglobals.PropertyGridchoice == 27) propertyGridMain?.Refresh();
        }

        /// <summary>Re-reads the pile draw properties shown in the property panel.</summary>
        public void RefreshPilePropertyGrid()
        {
            if (Myglobals.PropertyGridchoice == 28) propertyGridMain?.Refresh();
        }

        /// <summary>Opens the cable definitions (the properties of the cable draw tool).</summary>
        public void ShowCableProperties()
        {
            using (var f = new CableDefinitionsForm())
                f.ShowDialog(this);
            RefreshCablePropertyGrid();
        }

        // ---- Add-in API ----

        /// <summary>
        /// Drops the analysis results and unblocks the structure so the model can be edited again
        /// (the add-in API calls this before it changes an analysed model).
        /// </summary>
        public void ApiUnlockModelForEdit()
        {
            DropAnalysis();
            RefreshView();
        }

        /// <summary>Drops the analysis results, their diagrams and the shown loads, and unblocks the structure.</summary>
        private void DropAnalysis()
        {
            Myglobals.IfAnalysis = 0;
            Myglobals.StructureIsBlocked = 0;
            try { DocumentViewService.ClearDiagramStateOnAllSessions(); } catch { }
            try { DocumentViewService.ClearLoadDisplayStateOnAllSessions(); } catch { }
            button21.Visible = false;
            button22.Visible = false;
            displayDesignInfoToolStripMenuItem.Enabled = false;
            displayDesignInfoToolStripMenuItem1.Enabled = false;
        }

        /// <summary>Writes the whole model to <paramref name="path"/> so a transaction can be rolled back.</summary>
        public void ApiWriteRollbackSnapshot(string path)
        {
            if (!WriteModelSnapshot(path))
                throw new IOException("The model could not be written to the rollback file.");
        }

        /// <summary>Restores the model from a rollback file written by <see cref="ApiWriteRollbackSnapshot"/>.</summary>
        public void ApiRestoreRollbackSnapshot(string path)
        {
            if (!ReadModelSnapshot(path))
                throw new IOException("The rollback file could not be read.");
            SetIDValues();
            SetIDValuesE();
            RefreshView();
        }
    }
}
