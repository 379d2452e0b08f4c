using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes.ViewHosting;

namespace MIBEZO
{
    /// <summary>
    /// The controls of the main window: the classic plan / 3D / elevation panes (each a tab control
    /// with a base picture box and an overlay picture box on top of it), the document split host
    /// used when document views are on, the status strip, the quick toolbar and the in-canvas
    /// length input boxes.
    /// </summary>
    public partial class MainForm
    {
        // ---- Classic view panes: pictureBox1/3 plan base/overlay, 2/4 3D base/overlay, 5/6 elevation base/overlay ----
        public TabControl tabControlPlan;
        public TabControl tabControlELEV;
        public TabControl tabControl3D;
        public TabPage tabPagePlan;
        public TabPage tabPageELEV;
        public TabPage tabPage3D;
        public Panel panelPlan;
        public Panel panelELEV;
        public Panel panel3D;
        public PictureBox pictureBox1;
        public PictureBox pictureBox2;
        public PictureBox pictureBox3;
        public PictureBox pictureBox4;
        public PictureBox pictureBox5;
        public PictureBox pictureBox6;

        /// <summary>Document tab panes; null until <see cref="InitializeMainWindow"/> ran.</summary>
        public ViewSplitHost DocumentSplitHost;

        // ---- In-canvas length boxes (hosted on the GL view that needs them) ----
        public TextBox LengthInputBoxForGlGrip;
        public TextBox StairDzInputBoxForGl;

        // ---- Status strip ----
        public StatusStrip statusStrip1;
        public ToolStripStatusLabel anallyselbl1;
        public ToolStripStatusLabel anallyselbl2;
        public ToolStripProgressBar toolStripProgressBar1;
        public ToolStripStatusLabel LBLX;
        public ToolStripStatusLabel LBLY;
        public ToolStripStatusLabel LBLZ;

        // ---- Quick toolbar ----
        public ToolStrip toolStripQuick;
        /// <summary>Grips of the selected roofs and railings in plan.</summary>
        public ToolStripButton toolStripButton1;
        /// <summary>End marks and length grips of architectural walls in plan.</summary>
        public ToolStripButton toolStripButton59;
        /// <summary>
        /// Load pick mode: picked joints and shells are marked with the value 5 (their loads are
        /// shown) instead of being selected.
        /// </summary>
        public ToolStripButton toolStripButton70;
        public ToolStripComboBox UndoTypeCmb;
        public ToolStripMenuItem displayDesignInfoToolStripMenuItem;
        public ToolStripMenuItem displayDesignInfoToolStripMenuItem1;

        // ---- Diagram step buttons (previous / next step of a diagram) ----
        public Button button21;
        public Button button22;

        /// <summary>Panel that holds the classic panes or the document split host.</summary>
        public Panel panelWorkspace;

        /// <summary>
        /// Creates the window's controls and lays them out. Called once from the constructor.
        /// </summary>
        public void InitializeMainWindow()
        {
            SuspendLayout();

            panelWorkspace = new Panel { Name = "panelWorkspace", Dock = DockStyle.Fill, BackColor = SystemColors.Control };

            tabControlPlan = CreateViewPane("tabControlPlan", "Plan", out tabPagePlan, out panelPlan, out pictureBox1, out pictureBox3);
            tabControl3D = CreateViewPane("tabControl3D", "3D", out tabPage3D, out panel3D, out pictureBox2, out pictureBox4);
            tabControlELEV = CreateViewPane("tabControlELEV", "Elevation", out tabPageELEV, out panelELEV, out pictureBox5, out pictureBox6);
            tabPagePlan.BorderStyle = BorderStyle.FixedSingle;
            tabControlELEV.Visible = false;
            panelWorkspace.Controls.Add(tabControlPlan);
            panelWorkspace.Controls.Add(tabControl3D);
            panelWorkspace.Controls.Add(tabControlELEV);
            panelWorkspace.Resize += (s, e) => LayoutClassicPanes();

            button21 = new Button { Name = "button21", Text = "<", Size = new Size(32, 24), Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            button22 = new Button { Name = "button22", Text = ">", Size = new Size(32, 24), Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            button21.Click += (s, e) => StepDiagram(-1);
            button22.Click += (s, e) => StepDiagram(1);
            panelWorkspace.Controls.Add(button21);
            panelWorkspace.Controls.Add(button22);

            LengthInputBoxForGlGrip = CreateLengthBox("LengthInputBoxForGlGrip");
            StairDzInputBoxForGl = CreateLengthBox("StairDzInputBoxForGl");

            statusStrip1 = new StatusStrip { Name = "statusStrip1" };
            anallyselbl1 = new ToolStripStatusLabel { Name = "anallyselbl1", Visible = false };
            anallyselbl2 = new ToolStripStatusLabel { Name = "anallyselbl2", Visible = false };
            toolStripProgressBar1 = new ToolStripProgressBar { Name = "toolStripProgressBar1", Visible = false, Minimum = 0, Maximum = 100 };
            var spring = new ToolStripStatusLabel { Spring = true };
            LBLX = new ToolStripStatusLabel { Name = "LBLX", AutoSize = false, Width = 110, TextAlign = ContentAlignment.MiddleLeft };
            LBLY = new ToolStripStatusLabel { Name = "LBLY", AutoSize = false, Width = 110, TextAlign = ContentAlignment.MiddleLeft };
            LBLZ = new ToolStripStatusLabel { Name = "LBLZ", AutoSize = false, Width = 110, TextAlign = ContentAlignment.MiddleLeft };
            statusStrip1.Items.AddRange(new ToolStripItem[] { anallyselbl1, toolStripProgressBar1, anallyselbl2, spring, LBLX, LBLY, LBLZ });

            toolStripQuick = new ToolStrip { Name = "toolStripQuick", GripStyle = ToolStripGripStyle.Hidden };
            toolStripButton1 = new ToolStripButton { Name = "toolStripButton1", Text = "Grips", CheckOnClick = true, Checked = true, DisplayStyle = ToolStripItemDisplayStyle.Text };
            toolStripButton59 = new ToolStripButton { Name = "toolStripButton59", Text = "Arch grips", CheckOnClick = true, Checked = true, DisplayStyle = ToolStripItemDisplayStyle.Text };
            toolStripButton70 = new ToolStripButton { Name = "toolStripButton70", Text = "Load pick", CheckOnClick = true, DisplayStyle = ToolStripItemDisplayStyle.Text };
            toolStripButton70.CheckedChanged += (s, e) => RefreshView();
            UndoTypeCmb = new ToolStripComboBox { Name = "UndoTypeCmb", DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 110 };
            UndoTypeCmb.Items.AddRange(new object[] { "Model", "Plan graphics", "Elevation graphics" });
            UndoTypeCmb.SelectedIndex = 0;
            UndoTypeCmb.SelectedIndexChanged += (s, e) => { if (UndoTypeCmb.SelectedIndex >= 0) Myglobals.UndoType = UndoTypeCmb.SelectedIndex; };
            var undoButton = new ToolStripButton { Name = "undoButton", Text = "Undo", DisplayStyle = ToolStripItemDisplayStyle.Text };
            var redoButton = new ToolStripButton { Name = "redoButton", Text = "Redo", DisplayStyle = ToolStripItemDisplayStyle.Text };
            undoButton.Click += (s, e) => UndoType();
            redoButton.Click += (s, e) => RedoType();
            toolStripQuick.Items.AddRange(new ToolStripItem[] { undoButton, redoButton, UndoTypeCmb, new ToolStripSeparator(), toolStripButton1, toolStripButton59, toolStripButton70 });
            // The quick toolbar follows Tools > Language with the menus.
            Caption(undoButton, "Undo", "تراجع", "Отменить");
            Caption(redoButton, "Redo", "إعادة", "Повторить");
            Caption(toolStripButton1, "Grips", "المقابض", "Ручки");
            Caption(toolStripButton59, "Arch grips", "مقابض العناصر المعمارية", "Ручки архитектуры");
            Caption(toolStripButton70, "Load pick", "اختيار الأحمال", "Выбор нагрузок");
            LabelUndoTypes();

            displayDesignInfoToolStripMenuItem = new ToolStripMenuItem { Name = "displayDesignInfoToolStripMenuItem", Text = "Display Design Info", Enabled = false };
            displayDesignInfoToolStripMenuItem1 = new ToolStripMenuItem { Name = "displayDesignInfoToolStripMenuItem1", Text = "Display Design Info", Enabled = false };

            Controls.Add(panelWorkspace);
            try
            {
                projectExplorer = new ProjectExplorerControl { Name = "projectExplorer", Dock = DockStyle.Left, Width = 260 };
                projectExplorer.CloseRequested += (s, e) => projectExplorer.Visible = false;
                HookProjectExplorer();
                Controls.Add(new Splitter { Dock = DockStyle.Left, Width = 4 });
                Controls.Add(projectExplorer);
            }
            catch (Exception ex)
            {
                projectExplorer = null;
                System.Diagnostics.Debug.WriteLine("Project explorer not available: " + ex.Message);
            }
            Controls.Add(toolStripQuick);
            Controls.Add(statusStrip1);
            // The workspace fills what the docked bars leave.
            panelWorkspace.BringToFront();

            // The views are document tabs: plan, elevation, 3D, sheets and design modules open
            // side by side in the split panes.
            DocumentViewService.DocumentViewsEnabled = true;
            EnableDocumentViews();
            RememberExtrudedDisplayFlags();
            Shown += (s, e) => OpenInitialDocumentViews();

            ResumeLayout(true);
            LayoutClassicPanes();
        }

        /// <summary>A plan view and a 3D view open in the two panes when the window first shows.</summary>
        void OpenInitialDocumentViews()
        {
            if (DocumentSplitHost == null) return;
            foreach (var vp in DocumentSplitHost.AllViewports())
                if (vp != null) return;
            try
            {
                DocumentViewService.EnsurePlanLevelsReady();
                var plan = ViewSession.CreateDefault(ViewKind.Plan);
                plan.SelectedStory = DocumentViewService.ResolveDefaultPlanStoryIndex();
                DocumentSplitHost.LeftHost?.OpenView(ViewKind.Plan, plan);
                DocumentSplitHost.RightHost?.OpenView(ViewKind.View3D);
                DocumentViewService.ApplyNewModelPlanAndCameraDefaults();
                DocumentViewService.RefreshAllOpenViews();
                if (Myglobals.TempFile == 0) ResetUndoHistory();
            }
            catch (Exception ex)
            {
                Log("The initial views could not be opened: " + ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// Switches the workspace to document tabs: the split host replaces the classic panes and
        /// receives a plan view and a 3D view.
        /// </summary>
        void EnableDocumentViews()
        {
            if (DocumentSplitHost != null) return;
            DocumentSplitHost = new ViewSplitHost(this) { Name = "DocumentSplitHost" };
            DocumentViewService.SplitHost = DocumentSplitHost;
            tabControlPlan.Visible = false;
            tabControl3D.Visible = false;
            tabControlELEV.Visible = false;
            panelWorkspace.Controls.Add(DocumentSplitHost);
            DocumentSplitHost.BringToFront();
            button21.BringToFront();
            button22.BringToFront();
        }

        static TabControl CreateViewPane(string name, string title, out TabPage page, out Panel panel, out PictureBox baseBox, out PictureBox overlayBox)
        {
            var tc = new TabControl { Name = name };
            page = new TabPage(title) { Name = name.Replace("tabControl", "tabPage"), BorderStyle = BorderStyle.None, UseVisualStyleBackColor = true };
            panel = new Panel { Name = name.Replace("tabControl", "panel"), Dock = DockStyle.Fill, BackColor = Color.White };
            baseBox = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.White, SizeMode = PictureBoxSizeMode.Normal };
            // The overlay is a transparent child of the base box so the rubber bands and grips
            // drawn on it lie over the rendered picture.
            overlayBox = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.Transparent };
            baseBox.Controls.Add(overlayBox);
            panel.Controls.Add(baseBox);
            page.Controls.Add(panel);
            tc.TabPages.Add(page);
            return tc;
        }

        static TextBox CreateLengthBox(string name)
        {
            return new TextBox
            {
                Name = name,
                Visible = false,
                Width = 70,
                Height = 20,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = HorizontalAlignment.Center
            };
        }

        /// <summary>
        /// Places the visible classic panes side by side over the workspace and sizes the bitmaps
        /// of the renderers to them (50 px larger, as the view layout form does).
        /// </summary>
        void LayoutClassicPanes()
        {
            if (panelWorkspace == null || DocumentSplitHost != null) return;
            var panes = new System.Collections.Generic.List<TabControl>();
            foreach (var tc in new[] { tabControlPlan, tabControl3D, tabControlELEV })
                if (tc.Visible) panes.Add(tc);
            if (panes.Count == 0) return;
            int w = Math.Max(20, panelWorkspace.ClientSize.Width / panes.Count);
            int h = Math.Max(20, panelWorkspace.ClientSize.Height);
            for (int i = 0; i < panes.Count; i++)
            {
                panes[i].Location = new Point(i * w, 0);
                panes[i].Size = new Size(w, h);
            }
            Myglobals.BitampWidth2d = w + 50;
            Myglobals.BitampHight2d = h + 50;
            Myglobals.BitampWidth3d = w + 50;
            Myglobals.BitampHight3d = h + 50;
            Myglobals.BitampWidthelev = w + 50;
            Myglobals.BitampHightelev = h + 50;
            button22.Location = new Point(panelWorkspace.ClientSize.Width - 40, 4);
            button21.Location = new Point(panelWorkspace.ClientSize.Width - 76, 4);
        }

        /// <summary>Steps the shown diagram (push-over step, mode, diaphragm) back or forward.</summary>
        void StepDiagram(int what)
        {
            AnalysisModel.GetNextDiaphram(what);
        }
    }
}
