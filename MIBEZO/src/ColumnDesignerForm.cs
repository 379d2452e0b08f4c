/*
 * Holds the state of a column designer window and wires it into the surrounding program. The state
 * includes fixed-size arrays for bars, per-story analysis results, reinforcement and stirrup
 * geometry, 2D view pan and zoom values, and AutoCAD interop handles. The constructors register
 * the form with ColumnDesignerSession, both when it is created and each time it is activated, and
 * detach it when it closes; in detailing-only mode they rebuild the tab set and select the
 * reinforcement details page. A chosen column name goes through SetSelectedColumnName to the
 * location row layout and on to the host viewport's tab title. TheFileIsChanged drives prompting
 * and saving through PersistColumnReinforcement, and many UI steps sit in empty catch blocks so
 * that one failing step does not stop the ones after it.
 */
using System;
using System.Threading;
using MIBEZO.Classes;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;
using IOPath = System.IO.Path;
namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
        /// <summary>
        /// Fixed capacity of 2000 entries; nothing here grows the array, so any index used with it
        /// must stay below 2000.
        /// </summary>
        public BarsG[] BarG = new BarsG[2000];

        /// <summary>
        /// Same fixed capacity of 2000 as BarG, with no growth.
        /// </summary>
        public MultiLineBarsG[] MultiLineBarsG = new MultiLineBarsG[2000];
        public int theBarsNumber;
        public bool SuppressCloseSideEffects;
        /// <summary>
        /// Set only by the constructor in this code; it decides whether the tab set, toolbar
        /// buttons and interaction page are rebuilt for detailing.
        /// </summary>
        public bool DetailingOnlyMode;
        private string _selectedColumnName;

        private ToolStripButton _toolInteraction;
        private ToolStripButton _toolData;
        private ToolStripButton _toolDetails;
        private ToolStripButton _toolGl3d;
        public int RecBarsNumber;

        /// <summary>
        /// Created once per form with the argument 50 and readonly, so the same history object
        /// serves the form's whole lifetime.
        /// </summary>
        private readonly ColumnDesignerUndoHistory _undoHistory =
            new ColumnDesignerUndoHistory(50);
        /// <summary>
        /// Dirty flag: 1 means unsaved edits. The save paths compare against 1 only and reset it to
        /// 0 after a save or a discard.
        /// </summary>
        public int TheFileIsChanged;

        private bool _restoringUndo;
        private StatusStrip _designStatusStrip;


        private ToolStripStatusLabel _designStatusLabel;
        private ToolStripStatusLabel _designCheckLabel;

        double RedLineYR = 0;
        double TheMaxWidth = 0;
        double Minval = 0;
        double Maxval = 0;
        Int32 INTERSECTION = 0;

        double TheX0 = 0;
        double TheY0 = 0;

        int[] TahkikXY = new int[3];
        int xmove1 = 0;
        int ymove1 = 0;

        /// <summary>
        /// Starting 2D view zoom and origin, used before any pan or zoom has changed them.
        /// </summary>
        double Zoom2d = 50;
        float startX2d = 625;
        float startY2d = 525;
        int lastzoomX2d = 0;
        int lastzoomY2d = 0;
        int timetodo = 0;
        int xmove = 0;
        int ymove = 0;
        double lastzoomX2dR = 0;
        double lastzoomY2dR = 0;
        int anySide = 0;
        int BmpWidth2d = 0;
        int BmpHeight2d = 0;

        bool _detailingViewUserAdjusted = false;

        double[] TempXReal = new double[3];
        double[] TempYReal = new double[3];
        int TempX = 0;
        int TempY = 0;

        int GridNumberSX = 0;
        int GridNumberSY = 0;

        /// <summary>
        /// Each of these segment coordinate arrays holds at most 500 entries.
        /// </summary>
        double[] TX1Rx = new double[500];
        double[] TY1Rx = new double[500];
        double[] TX2Rx = new double[500];
        double[] TY2Rx = new double[500];

        double[] TX1Ry = new double[500];
        double[] TY1Ry = new double[500];
        double[] TX2Ry = new double[500];
        double[] TY2Ry = new double[500];

        /// <summary>
        /// Grid coordinates in real units and in 2D pixels, each capped at 10000 entries.
        /// </summary>
        double[] GridXR = new double[10000];
        double[] GridYR = new double[10000];

        int[] GridX2D = new int[10000];
        int[] GridY2D = new int[10000];

        double TempX12Real = 0;
        double TempY12Real = 0;
        int MouseButtonsLeft = 0;




        /// <summary>
        /// Field initializers run before the constructor body, so the main form is looked up once,
        /// when this form is constructed.
        /// </summary>
        MainForm F = MainForm.TryGetMainForm();


        int[] storyOrder;
        /// <summary>
        /// Per-story result arrays; they stay null until a column is loaded, which is why
        /// PersistColumnReinforcement checks WidthSec and HeightSec before saving the section.
        /// </summary>
        public double[] FrameDeltaX1;
        public double[] FrameDeltaY1;
        public double[] FrameDeltaX2;
        public double[] FrameDeltaY2;
        public double[] AxialForce;
        public double[] AxialForceUP;
        public double[] AxialForceDN;
        public double[] SpanLength;
        public double[] WidthSec;
        public double[] HeightSec;
        public int[] SpanSec;
        public double[] M3UP;
        public double[] M3DN;
        public double[] M2UP;
        public double[] M2DN;
        public double[] V2UP;
        public double[] V2DN;
        public double[] V3UP;
        public double[] V3DN;
        public double[] U2UP;
        public double[] U2DN;
        public double[] U3UP;
        public double[] U3DN;
        public double[] ReinforcementAmount;
        public int[] SectionUnsatisfied;
        public double[] ReinforcementDistance;
        public double[] ReinforcementRatio;
        public int[] ReinforcementNumber;
        public int[] ReinforcementDiameter;

        public int SelectedLoadPattern;
        public int SelectedLoadCompination;
        public int PatternOrCompination;

        double BarsAmount;
        double BarsDistance;
        double BarsRatio;
        Int32 BarsNumber;

        /// <summary>
        /// Id of the selected column; 0 or below means no column, and the save, flush and
        /// interaction paths return early in that case.
        /// </summary>
        public int selectedAamood;
        public double[,] BarXR;
        public double[,] BarYR;
        public Int32[,] BarDiR;
        public Int32[,] BarMaterial;
        public int[,] BarED;
        public int[] AsawerNumber;
        public int[] AsawerDiameter;
        public double[,,] AsawerX;
        public double[,,] AsawerY;
        public double[] AsawerSTop;
        public double[] AsawerSMiddle;
        public double[] AsawerSBottom;
        public double[] AsawerDisTop;
        public double[] AsawerDisMiddle;
        public double[] AsawerDisBottom;
        public int stirrupsNumber;
        public int[] stirrupInNum;
        public int[] stirrupInGroupSub;
        public int[] stirrupInGroup;
        public int[] stirrupInSpan;
        public int[] stirrupDiameter;
        public int[] stirrupPointNumbers;
        public double[,] stirrupPointXR;
        public double[,] stirrupPointYR;
        public double[,] stirrupPointZR;
        public int ReinforcementBarNumberD;
        public int[] ReinforcementPointNumbersD;
        public double[,] ReinforcementPointXRD;
        public double[,] ReinforcementPointYRD;
        public double[,] ReinforcementPointZRD;
        public int[] ReinforcementKindD;
        public int[] ReinforcementInGroupD;
        public int[] ReinforcementDiameterD;
        public int[] ReinforcementSelectedD;
        public int[] ReinforcementHiddenD;
        int renloades;

        bool _detailingAutoFitPending;
        bool _detailingAutoFitForcePending;
        int veiwRenforcement;
        int veiwRenforcementShear;
        int DrowGrid;
        /// <summary>
        /// Static, so one document and one layer reference are shared by every open designer
        /// instance.
        /// </summary>
        public static AcadDocument gbl_doc;
        public static AcadLayer SwitchLayer;
        Label _glPropsLabel;
        private double[] Point1 = null;
        private double[] Point2 = null;
        private ToolStrip _glToolStrip;

        int[] DGroup = new int[33];
        int[] DR = new int[13];
        AcadApplication AcadApp = null;
        AcadLine Line = null;
        AcadText Texts = null;
        AcadCircle Circle = null;
        AcadArc Arc = null;
        private System.ComponentModel.IContainer components = null;

        private TabControl tabControl1;
        private TabPage tabPage1;
        private PictureBox pictureBox1;
        private GroupBox groupBox3;
        private DataGridView SpansData;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column9;
        private DataGridViewTextBoxColumn Column10;
        private DataGridViewTextBoxColumn Column11;
        private DataGridViewTextBoxColumn Column12;
        private GroupBox groupBox8;
        private Label label6;
        private Label label7;
        private TextBox textBox5;
        private TextBox textBox4;
        private GroupBox groupBox1;
        private Button button2;
        private ComboBox comboBox5;
        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private GroupBox groupBox4;
        private DataGridView SpansData1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private PictureBox pictureBoxGl;
        private Label label16;
        private ComboBox comboBox4;
        private GroupBox groupBox7;
        private ComboBox comboBox3;
        private RadioButton radioButton8;
        private ComboBox comboBox1;
        private RadioButton radioButton7;
        private GroupBox groupBox2;
        private ComboBox comboBox2;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton toolStripButton3;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripButton toolStripButton10;
        private ToolStripButton toolStripButton21;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private Label LBLY;
        private Label LBLX;
        private Label label1;
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButton24;
        private ToolStripButton toolStripButton25;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton toolStripButton34;
        private ToolStripButton toolStripButton33;
        private ToolStripButton toolStripButton20;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton toolStripButton19;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton toolStripButton65;
        private GroupBox groupBox6;
        private RadioButton radioButton6;
        private RadioButton radioButton5;
        private RadioButton radioButton4;
        private RadioButton radioButton3;
        private PictureBox pictureBox2;
        private GroupBox groupBox5;
        private RadioButton radioButton19;
        private RadioButton radioButton18;
        private RadioButton radioButton17;
        private RadioButton radioButton16;
        private RadioButton radioButton15;
        private RadioButton radioButton14;
        private RadioButton radioButton13;
        private RadioButton radioButton12;
        private RadioButton radioButton11;
        private DataGridView SpansData2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewButtonColumn dataGridViewButtonColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn14;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn15;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn16;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn17;
        private CheckBox checkBox1;
        private ToolStripButton toolStripButton2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn12;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn13;
        private DataGridViewTextBoxColumn Column8;
        private DataGridViewTextBoxColumn Column13;
        private DataGridViewTextBoxColumn Column14;
        private DataGridViewTextBoxColumn Column15;
        private DataGridViewTextBoxColumn Column17;
        private DataGridViewTextBoxColumn Column16;

        private TabPage _tabInteraction;
        private PictureBox _picturePm;
        private PictureBox _picturePm3d;
        private SplitContainer _splitPm;
        private ComboBox _comboPmStory;
        private RadioButton _radioPmWithPhi;
        private RadioButton _radioPmNoPhi;
        private RadioButton _radioPmDemandTop;
        private RadioButton _radioPmDemandBot;
        private Label _labelPmUtil;
        private Label _labelPmInfo;
        private Label _labelPm2d;
        private Label _labelPm3d;
        private Button _buttonPmRefresh;
        private Button _buttonPmRotLeft;
        private Button _buttonPmRotRight;
        private Button _buttonPmRotUp;
        private Button _buttonPmRotDown;
        private GroupBox _grpPmPhi;
        private GroupBox _grpPmDemand;
        private bool _pmUiBuilt;
        private System.Windows.Forms.Timer _pmResizeTimer;
        private int _pmSelectedStory = 1;
        private double _pmViewDx = 45;
        private double _pmViewDy = 60;

        /// <summary>
        /// Fixed slot counts for the second and third dimensions of the tie, stirrup and draft
        /// point arrays.
        /// </summary>
        private const int AsawerTieSlots = 50;
        private const int AsawerCornerSlots = 5;
        private const int StirrupPointSlots = 5;
        private const int DraftPointSlots = 11;

        private ColumnDesignerGlView _glView;
        private ToolStripButton _btnGlIso;
        private ToolStripButton _btnGlElev;
        private ToolStripButton _btnGlAddKink;
        private ToolStripButton _btnGlDelKink;
        private ToolStripButton _btnGlRegenKink;
        private ToolStripButton _btnGlClash;
        private ToolStripButton _btnGlHelp;
        private ToolStripStatusLabel _glStatusLabel;
        private bool _glTabSelectionWired;

        private ContextMenuStrip _viewContextMenu;
        private ToolStripMenuItem _miViewLocalAxes;
        private ToolStripMenuItem _miViewConnectedBeams;

        private Panel _dataDiagramTogglePanel;
        private CheckBox _chkDiagramAxial;
        private CheckBox _chkDiagramV22;
        private CheckBox _chkDiagramV33;
        private CheckBox _chkDiagramM22;
        private CheckBox _chkDiagramM33;
        private CheckBox _chkDiagramDisp;
        private GroupBox _gbDiagramToggles;

        private TabPage _tabSummary;
        private DataGridView _gridSummary;
        private Button _btnEnvelope;
        private Button _btnReport;
        private Label _labelSummaryHeader;
        private bool _summaryUiBuilt;
        private ToolStripButton _toolEnvelope;
        private ToolStripButton _toolReport;
        private RadioButton _radioEnvelope;
        private bool _lastDesignWasEnvelope;
        private bool _envelopeRadioWired;
        /// <summary>
        /// Starts as an empty array rather than null, so code can read its length before any
        /// summary has been built.
        /// </summary>
        private ColumnStorySummaryRow[] _lastSummary = new ColumnStorySummaryRow[0];

        public int LastDesignPatternOrCombination;
        public int LastDesignLoadCaseIndex0;
        public int LastDesignLoadComboIndex0;
        /// <summary>
        /// Last design snapshot: load type, zero-based case and combination indices, and display
        /// labels, kept so that a later save can commit the loads that were used.
        /// </summary>
        public bool HasLastDesignSnapshot;
        public string LastDesignLoadName = "";
        public string LastDesignLoadFormula = "";
        public string LastDesignModeLabel = "";
        private bool _applyingDesignSnapshotUi;
        private bool _desPendingCommit;
       
        /// <summary>
        /// Chains to the main constructor with detailing-only mode off.
        /// </summary>
        public ColumnDesignerForm()
            : this(false)
        {
        }

        public ColumnDesignerForm(bool detailingOnlyMode)
        {
            // The flag is assigned before InitializeComponent, so any code run during component
            // setup already sees the requested mode.
            DetailingOnlyMode = detailingOnlyMode;
            InitializeComponent();
            // Wheel events that reach the form itself are routed to the same handler as the
            // canvas, so zooming still works when focus is not on the picture box.
            this.MouseWheel += new MouseEventHandler(pictureBox4_MouseWheel);

            // Attaching now and again on each activation keeps the session pointed at whichever
            // designer the user used last.
            ColumnDesignerSession.Attach(this);
            this.Activated += (s, e) => ColumnDesignerSession.Attach(this);
            // Detaching on close stops the session from keeping a reference to a disposed form.
            this.FormClosed += ColumnDesignerForm_FormClosedDetach;
            // In detailing-only mode the tab set is rebuilt and the view context menu is created
            // once, during construction.
            if (DetailingOnlyMode)
            {
                ApplyDetailingOnlyModeUi();
                EnsureViewContextMenu();
            }
        }

        /// <summary>Factory that creates and shows the detailing-only dialog.</summary>
        public static DialogResult ShowDetailingOnlyDialog(IWin32Window owner = null)
        {
            // The dialog shown is a ColumnReinforcementDetailingForm; the using block disposes it
            // after the modal call returns.
            using (var dlg = new ColumnReinforcementDetailingForm())
            {
                // With no owner, the dialog is shown without a parent window.
                return owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Handler attached in the constructor; it undoes the session attach when the form closes.
        /// </summary>
        void ColumnDesignerForm_FormClosedDetach(object sender, FormClosedEventArgs e)
        {
            ColumnDesignerSession.Detach(this);
        }

        /// <summary>
        /// Read-only view of selectedAamood for callers outside the form.
        /// </summary>
        public int SelectedAamoodForDesign { get { return selectedAamood; } }

        /// <summary>Display name of the selected column member.</summary>
        public string SelectedColumnDisplayName
        {
            get
            {
                // The name is resolved in order: the stored name, then label16's text, then "C"
                // plus the id, then an empty string. For example, with no stored name, a
                // placeholder label and id 12, the result is "C12". Placeholder text is skipped at
                // each step, so a localized "Column" caption is never returned as a name.
                if (!string.IsNullOrEmpty(_selectedColumnName) && !IsColumnNamePlaceholder(_selectedColumnName))
                    return _selectedColumnName.Trim();
                if (label16 != null && !string.IsNullOrEmpty(label16.Text) && !IsColumnNamePlaceholder(label16.Text))
                    return label16.Text.Trim();
                return selectedAamood > 0 ? "C" + selectedAamood : "";
            }
        }

        /// <summary>
        /// Empty or null text counts as a placeholder, as does the bare word for "Column" in any of
        /// the three UI languages after trimming.
        /// </summary>
        static bool IsColumnNamePlaceholder(string text)
        {
            if (string.IsNullOrEmpty(text)) return true;
            string t = text.Trim();
            return t == "Column" || t == "العمود" || t == "Колонна";
        }

        /// <summary>Tab title: "Column" / "العمود" / "Колонна" plus selected column id.</summary>
        public string FormatColumnTabTitle()
        {
            // With an English UI and id "C12" the title is "Column C12"; with no id it is just
            // "Column".
            string id = SelectedColumnDisplayName;
            string baseTitle = UiLang.T("Column", "العمود", "Колонна");
            if (string.IsNullOrEmpty(id))
                return baseTitle;
            return baseTitle + " " + id;
        }

        void SetSelectedColumnName(string name)
        {
            // Null or empty input is stored as an empty string; anything else is trimmed.
            _selectedColumnName = string.IsNullOrEmpty(name) ? "" : name.Trim();
            if (label16 != null)
            {
                label16.Text = string.IsNullOrEmpty(_selectedColumnName) ? "" : _selectedColumnName;
                // The label keeps the name but stays hidden; the name is shown through the host
                // tab title synced below.
                label16.Visible = false;
            }

            // Layout and title sync each have their own try block, so a layout failure does not
            // stop the tab title update.
            try
            {
                LayoutColumnLocationChrome();
            }
            catch
            {
            }

            try
            {
                SyncHostDocumentTabTitle();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing when the form is not inside a viewport that has a session; otherwise it
        /// pushes the title and, for ids above 0, the column id, then refreshes the tab. An id of 0
        /// leaves any earlier stored id in place.
        /// </summary>
        void SyncHostDocumentTabTitle()
        {
            Classes.ViewHosting.ViewportControl viewport =
                Classes.ViewHosting.ViewportControl.FindParentViewport(this);
            if (viewport?.Session == null)
                return;
            viewport.Session.ColumnTabTitle = FormatColumnTabTitle();
            if (selectedAamood > 0)
                viewport.Session.ColumnAamoodId = selectedAamood;
            viewport.Session.RefreshTitle();
            // The null-conditional chain skips the update when there is no split host or when no
            // host contains this viewport.
            Classes.ViewHosting.DocumentViewService.SplitHost?.HostContaining(viewport)?.UpdateTabTitle(viewport);
        }

        /// <summary>Keeps design-mode combo and column name on one aligned row.</summary>
        void LayoutColumnLocationChrome()
        {
            // Without the group box there is nothing to lay out, so the method returns before
            // touching any child control.
            if (groupBox7 == null)
                return;

            if (label16 != null)
                label16.Visible = false;

            // Controls are placed left to right from a running x position. For example, with a
            // 100-wide combo: it spans 8 to 108, so the next left is 114; a 40-wide label spans
            // 114 to 154, giving 158; a 120-wide combo spans 158 to 278, giving 286, which becomes
            // the group width. The group width never drops below 120.
            const int gap = 8;
            int left = gap;
            // The design-mode combo takes a slot only while it is visible; when hidden, the label
            // starts at the left gap.
            bool designVisible = comboBox3 != null && comboBox3.Visible;
            if (designVisible)
            {
                comboBox3.Left = left;
                comboBox3.Top = 11;
                left = comboBox3.Right + 6;
            }

            if (label1 != null)
            {
                label1.Left = left;
                label1.Top = 16;
                left = label1.Right + 4;
            }

            if (comboBox4 != null)
            {
                comboBox4.Left = left;
                comboBox4.Top = 12;
                left = comboBox4.Right + 8;
            }

            groupBox7.Width = Math.Max(120, left);

            try
            {
                // The detailing design-mode row is laid out after the location row, and its
                // failure does not undo the work above.
                LayoutDetailingDesignModeChrome();
            }
            catch
            {
            }
        }

        /// <summary>Session binding for AutoCAD globals (call when this window is docked or activated).</summary>
        public void ActivateDesignerSessionGlobals()
        {
            // Re-attaching here covers docking, where the form may become current without an
            // Activated event.
            ColumnDesignerSession.Attach(this);
            // The global group-designer flag is set only when a column is selected; it is not
            // reset here.
            if (selectedAamood > 0)
                Myglobals.ColumnsGroupDesigner = 1;
            if (DetailingOnlyMode)
            {
                // In detailing mode the interaction page is restored and the loads are prepared;
                // each step is guarded on its own.
                try { EnsureDetailingInteractionTabPresent(); }
                catch { }
                try
                {
                    PrepareInteractionAfterColumnLoad();
                }
                catch
                {
                }
            }

            TakeKeyboardFocus();
        }

        void EnsureDetailingInteractionTabPresent()
        {
            // Puts back pages that were removed: the data page at index 0 and the interaction page
            // at the end. Headers are shown once more than one page exists.
            if (!DetailingOnlyMode || tabControl1 == null)
                return;
            try
            {
                EnsureInteractionTabUi();
            }
            catch
            {
            }
            // Contains checks keep a page from being inserted twice on repeated calls.
            if (tabPage1 != null && !tabControl1.TabPages.Contains(tabPage1))
                tabControl1.TabPages.Insert(0, tabPage1);
            if (_tabInteraction != null && !tabControl1.TabPages.Contains(_tabInteraction))
                tabControl1.TabPages.Add(_tabInteraction);
            if (tabControl1.TabPages.Count > 1)
                ShowDetailingTabHeaders();
            EnsureDetailingWorkspaceToolbarButtons();
            if (groupBox2 != null)
                groupBox2.Visible = true;
            try
            {
                EnsureDetailingDesignModeChrome();
            }
            catch
            {
            }
        }

        void PrepareInteractionAfterColumnLoad()
        {
            // With no column selected there is nothing to calculate.
            if (selectedAamood < 1)
                return;
            try
            {
                // Loads are recalculated first, so that the story list and diagram below use
                // current values.
                CalculateLoads();
            }
            catch
            {
            }
            try
            {
                // The story list and diagram are rebuilt only when the interaction page is the
                // visible one, which avoids that work for hidden pages.
                if (_tabInteraction != null && tabControl1 != null && tabControl1.SelectedTab == _tabInteraction)
                {
                    RebuildPmStoryList();
                    RefreshInteractionDiagram();
                }
            }
            catch
            {
            }
        }

        /// <summary>Give keyboard focus to the detailing canvas (not AutoCAD — avoids stealing CAD focus).</summary>
        public void TakeKeyboardFocus()
        {
            // Focus that is already somewhere inside the form is left where it is.
            if (this.ContainsFocus)
                return;
            try
            {
                if (pictureBox4 != null && pictureBox4.Visible)
                {
                    // TabStop is turned on before Focus is called. If the canvas still does not
                    // end up holding focus, the form itself is focused instead.
                    pictureBox4.TabStop = true;
                    pictureBox4.Focus();
                    if (this.ContainsFocus)
                        return;
                }

                if (!this.Focused)
                    this.Focus();
            }
            catch
            {
            }
        }

        public bool IsReinforcementDetailsTabActive
        {
            get
            {
                // True only while the reinforcement details page is the selected tab.
                return tabControl1 != null
                       && tabPage2 != null
                       && tabControl1.SelectedTab == tabPage2;
            }
        }

        public bool IsInteractionTabActive
        {
            get
            {
                return tabControl1 != null && _tabInteraction != null
                       && tabControl1.SelectedTab == _tabInteraction;
            }
        }

        /// <summary>
        /// Language 1 gives Arabic, 2 gives Russian, and any other value gives English.
        /// </summary>
        string DirtyPromptMessage()
        {
            if (Myglobals.TheLanguage == 1)
                return "تم تعديل القيم، هل تريد الحفظ؟";
            if (Myglobals.TheLanguage == 2)
                return "Значения изменены. Сохранить?";
            return "The values have changed, do you want to save?";
        }

        /// <summary>
        /// Returns true when the caller may go on, which means nothing was dirty, the save
        /// succeeded, or the user discarded. It returns false when the user cancels or the save
        /// fails.
        /// </summary>
        public bool PromptAndFlushDirtyChanges()
        {
            if (TheFileIsChanged != 1)
                return true;

            DialogResult r = MessageBox.Show(
                DirtyPromptMessage(),
                "AMS",
                MessageBoxButtons.YesNoCancel);

            if (r == DialogResult.Cancel)
                return false;
            if (r == DialogResult.Yes)
            {
                // A failed save keeps the form dirty and returns false, so the caller stops as it
                // would on Cancel.
                if (!PersistColumnReinforcement())
                    return false;
            }
            else
                TheFileIsChanged = 0;

            return true;
        }

        /// <summary>Saves silently when dirty.</summary>
        public void FlushDirtyChangesSilent()
        {
            // Saves without asking. With no column selected, the flag is simply cleared.
            if (TheFileIsChanged != 1)
                return;
            if (selectedAamood == 0)
            {
                TheFileIsChanged = 0;
                return;
            }
            try
            {
                PersistColumnReinforcement();
            }
            catch
            {
            }

            // The flag is cleared after the save attempt, whatever its outcome.
            TheFileIsChanged = 0;
        }

        /// <summary>Store column geometry and reinforcement to the project.</summary>
        public bool PersistColumnReinforcement()
        {
            // Without a selected column there is nothing to store, so the method reports failure.
            if (selectedAamood == 0)
                return false;

            // Attaches first, as the activation handlers do, so the session refers to this form
            // while it saves.
            ColumnDesignerSession.Attach(this);
            try
            {
                // The section is saved only once the section arrays exist; if it throws, that is
                // swallowed and the reinforcement save still runs.
                if (WidthSec != null && HeightSec != null)
                    saveto();
            }
            catch
            {
            }

            try
            {
                // On success, the load snapshot is committed in its own guard, the form's flag is
                // cleared and the global Myglobals flag is set to 1. This moves the dirty state
                // from the form to the project.
                SetReinforcement();
                try { CommitDesignLoadSnapshotOnColumnSave(); } catch { }
                TheFileIsChanged = 0;
                Myglobals.TheFileIsChanged = 1;
                return true;
            }
            catch
            {
                // If SetReinforcement throws, the form stays dirty and false is returned.
                TheFileIsChanged = 1;
                return false;
            }
        }

        void ApplyDetailingOnlyModeUi()
        {
            // Only detailing mode with a tab control present is affected.
            if (!DetailingOnlyMode || tabControl1 == null)
                return;

            ApplyDetailingOnlyWindowTitle();
            // resizeme fits the chrome and the pages to the window, so the view does not scroll
            // (scrolling to the focused drawing would hide the tool strip and the design mode).
            AutoScroll = false;

            try
            {
                EnsureInteractionTabUi();
            }
            catch
            {
            }

            tabControl1.SuspendLayout();
            try
            {
                // Pages are re-added in a fixed order: data, details, 3D, interaction. Suspending
                // layout batches the changes into one layout pass.
                tabControl1.TabPages.Clear();
                if (tabPage1 != null)
                    tabControl1.TabPages.Add(tabPage1);
                if (tabPage2 != null)
                    tabControl1.TabPages.Add(tabPage2);
                if (tabPage3 != null)
                    tabControl1.TabPages.Add(tabPage3);
                if (_tabInteraction != null)
                    tabControl1.TabPages.Add(_tabInteraction);
            }
            finally
            {
                tabControl1.ResumeLayout();
            }

            // With only one page the tab strip is collapsed, so the window looks like a single
            // view.
            if (tabControl1.TabPages.Count <= 1)
                HideDetailingTabHeaders();
            else
                ShowDetailingTabHeaders();

            // The details page opens first; if it does not exist, the first remaining page is
            // selected.
            if (tabPage2 != null)
                tabControl1.SelectedTab = tabPage2;
            else if (tabControl1.TabPages.Count > 0)
                tabControl1.SelectedIndex = 0;

            if (toolStrip2 != null && tabPage2 != null)
            {
                // The tool strip is moved onto the details page and anchored to stretch with that
                // page's width.
                if (toolStrip2.Parent != tabPage2)
                    tabPage2.Controls.Add(toolStrip2);
                toolStrip2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                toolStrip2.Visible = true;
                toolStrip2.BringToFront();
            }

            EnsureDetailsSaveButton();
            EnsureDetailingFitButton();
            EnsureDetailingWorkspaceToolbarButtons();

            if (groupBox7 != null)
                groupBox7.Visible = true;
            if (groupBox2 != null)
                groupBox2.Visible = true;
            try { LayoutColumnLocationChrome(); }
            catch { }
            try { EnsureDetailingDesignModeChrome(); }
            catch { }
            if (toolStrip1 != null)
                toolStrip1.Visible = true;
            if (groupBox1 != null)
                groupBox1.Visible = true;
            if (groupBox4 != null)
                groupBox4.Visible = true;
            if (pictureBox3 != null)
            {
                pictureBox3.BorderStyle = BorderStyle.None;
                pictureBox3.Margin = Padding.Empty;
            }
            if (pictureBox4 != null)
            {
                pictureBox4.BorderStyle = BorderStyle.None;
                pictureBox4.Margin = Padding.Empty;
            }

            // The group box is moved onto the details page only if it currently sits elsewhere.
            if (groupBox6 != null && tabPage2 != null && groupBox6.Parent != tabPage2)
                tabPage2.Controls.Add(groupBox6);

        }

        void HideDetailingTabHeaders()
        {
            if (tabControl1 == null)
                return;
            // Flat buttons with a fixed item size of 0 by 1 pixel shrink the tab strip until it is
            // effectively invisible, while the pages themselves stay usable.
            tabControl1.Appearance = TabAppearance.FlatButtons;
            tabControl1.SizeMode = TabSizeMode.Fixed;
            tabControl1.Multiline = true;
            tabControl1.Padding = new Point(0, 0);
            tabControl1.ItemSize = new Size(0, 1);
            tabControl1.Margin = Padding.Empty;
            if (tabPage2 != null)
            {
                tabPage2.Padding = Padding.Empty;
                tabPage2.Margin = Padding.Empty;
            }
        }

        void ShowDetailingTabHeaders()
        {
            if (tabControl1 == null)
                return;
            // Restores normal tabs, reversing the collapse done by HideDetailingTabHeaders, then
            // localizes each page title for language 1, language 2 or English.
            tabControl1.Appearance = TabAppearance.Normal;
            tabControl1.SizeMode = TabSizeMode.Normal;
            tabControl1.Multiline = false;
            tabControl1.Padding = new Point(6, 3);
            tabControl1.ItemSize = new Size(140, 24);
            tabControl1.Margin = Padding.Empty;
            tabControl1.ShowToolTips = true;
            LocalizeInteractionTabTitle();
            if (tabPage1 != null)
                tabPage1.Text = Myglobals.TheLanguage == 1 ? "البيانات"
                    : Myglobals.TheLanguage == 2 ? "Данные" : "Data";
            if (tabPage2 != null)
                tabPage2.Text = Myglobals.TheLanguage == 1 ? "تفاصيل التسليح"
                    : Myglobals.TheLanguage == 2 ? "Детали армирования" : "Reinforcement details";
            if (tabPage3 != null)
                tabPage3.Text = Myglobals.TheLanguage == 1 ? "شكل ثلاثي الأبعاد"
                    : Myglobals.TheLanguage == 2 ? "3D форма" : "3D shape";
        }

        void EnsureDetailingWorkspaceToolbarButtons()
        {
            // Toolbar buttons are added only in detailing mode; they are localized after all of
            // them have been ensured.
            if (!DetailingOnlyMode || toolStrip1 == null)
                return;

            EnsureDetailingDataToolbarButton();
            EnsureDetailingDetailsToolbarButton();
            EnsureDetailingGl3dToolbarButton();
            EnsureDetailingInteractionToolbarButton();
            EnsureDetailingReportToolbarButton();
            LocalizeDetailingWorkspaceToolbarButtons();
        }

        void EnsureDetailingReportToolbarButton()
        {
            if (!DetailingOnlyMode || toolStrip1 == null)
                return;
            // Idempotent: a second call does nothing while the button is still on the strip.
            if (_toolReport != null && toolStrip1.Items.Contains(_toolReport))
                return;

            _toolReport = new ToolStripButton
            {
                Name = "toolStripButtonColumnReport",
                DisplayStyle = ToolStripItemDisplayStyle.Text,
            };
            // Each click opens the detailed report, passing true.
            _toolReport.Click += (s, e) => OpenDetailedReport(true);

            // The report button goes right after the interaction button, or at the end when there
            // is none. For example, with 5 items and interaction at index 3, it is inserted at
            // index 4; Math.Min keeps the index within the item count.
            int idx = toolStrip1.Items.Count;
            if (_toolInteraction != null && toolStrip1.Items.Contains(_toolInteraction))
                idx = toolStrip1.Items.IndexOf(_toolInteraction) + 1;
            toolStrip1.Items.Insert(Math.Min(idx, toolStrip1.Items.Count), _toolReport);
        }
    }
}
