/*
 * Hosts the beam designer window. It copies one beam of the model into fixed-size, 1-based working
 * arrays, lets the views and tools edit them, and writes them back. LoadJaez, or
 * TryLoadJaezForExport for exporters, fills the arrays from the model's beam entry; SaveToJaez
 * copies covers, bar groups, detailed bars and stirrups back, while span lengths and sections are
 * read but never written. TheFileIsChanged tracks unsaved edits: FlushDirtyChangesSilent writes
 * them and marks the whole project changed, and PromptAndFlushDirtyChanges asks first and guards
 * beam switching and closing. The form registers with BeamDesignerSession when created and loaded,
 * and detaches on close or dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Beam (jaez) designer tab. It holds the working copy of one beam line: span geometry
    /// (1..Spans, supports 1..Spans+1), required forces from the last design, the bar groups per
    /// span and support face, and the detailed bars and stirrups. ForBeamDesigner and the drawing
    /// and export helpers read and write these arrays; the form loads them from the model's
    /// JaezElement and writes them back on save.
    /// </summary>
    public partial class BeamDesignerForm : Form
    {
        #region Beam data (1-based arrays)

        /// <summary>
        /// Number of spans, capped at 98 on load so the support index Spans + 1 still fits the
        /// 100-slot arrays, whose slot 0 is unused.
        /// </summary>
        public int Spans;
        /// <summary>
        /// Model index of the open beam; below 1 means no beam is loaded, and the bar and clipboard
        /// commands then return at once.
        /// </summary>
        public int SelectedJaezForDesign;
        /// <summary>
        /// Span lengths, rounded to 3 decimals on load and never written back to the model.
        /// </summary>
        public double[] BeamLength = new double[100];
        /// <summary>
        /// Support widths for 1..Spans+1, one more entry than spans because each span has a support
        /// at both ends.
        /// </summary>
        public double[] SupportWeidth = new double[100];
        public int[] SpanSection = new int[100];
        public string[] SpanSEC = new string[100];
        public double[] SpanHeight = new double[100];
        public double[] SpanWidth = new double[100];
        /// <summary>
        /// The width read from the section on load, kept beside SpanWidth.
        /// </summary>
        public double[] SpanWidth0 = new double[100];
        public double[] SpanBF = new double[100];
        public double[] SpanTF = new double[100];
        public double[] SpanTW = new double[100];
        public double[] SpanTWB = new double[100];
        public int[] SpanRotated33 = new int[100];
        public int[] SpanRotated22 = new int[100];
        /// <summary>
        /// Covers per span; unlike the section sizes these are written back by SaveToJaez, and
        /// SpanCoverLeft sets the lateral spread of bars added by AddBar.
        /// </summary>
        public double[] SpanCoverTop = new double[100];
        public double[] SpanCoverBottom = new double[100];
        public double[] SpanCoverLeft = new double[100];
        public double[] SpanCoverRight = new double[100];

        // Three shear zones per span: spacing, Z limits, and the two X boundaries between them.
        public double[,] SpanShearDis = new double[100, 4];
        /// <summary>
        /// Zones 1..3 use columns 1..3 with column 0 unused; the selection flags are cleared on
        /// every load and never saved.
        /// </summary>
        public int[,] SpanShearDisSelected = new int[100, 4];
        /// <summary>
        /// Columns 1 and 2 hold the two X bounds that divide a span into its three zones.
        /// </summary>
        public double[,] SpanShearX = new double[100, 3];
        public double[,] SpanShearZ1 = new double[100, 4];
        public double[,] SpanShearZ2 = new double[100, 4];

        // Required forces and design values per span (Sp) and support (Su).
        public double[] MomentUpSp = new double[100];
        public double[] MomentDnSp = new double[100];
        public double[] MomentUpSu = new double[100];
        public double[] MomentDnSu = new double[100];
        public double[] ShearSp = new double[100];
        public double[] ShearSuL = new double[100];
        public double[] ShearSuR = new double[100];
        public double[] ShearSpVal = new double[100];
        public double[] ShearSuLVal = new double[100];
        public double[] ShearSuRVal = new double[100];
        public double[] TorsionSpVal = new double[100];
        public double[] TorsionSuLVal = new double[100];
        public double[] TorsionSuRVal = new double[100];
        public double[] TorsionAlSp = new double[100];
        public double[] TorsionAlSuL = new double[100];
        public double[] TorsionAlSuR = new double[100];
        public double[] DesignMPosSp = new double[100];
        public double[] DesignMNegSp = new double[100];
        public double[] DesignMPosSu = new double[100];
        public double[] DesignMNegSu = new double[100];

        // Longitudinal bar groups: GR = group count, No = bars, D = diameter (mm), Ki = kind.
        public int[] BarsSpUpGR = new int[100];
        /// <summary>
        /// The second index is the group, 1..49; ReadGroups caps the count at 49, so the 50-column
        /// arrays are not overrun on load.
        /// </summary>
        public int[,] BarsSpUpNo = new int[100, 50];
        public int[,] BarsSpUpD = new int[100, 50];
        public int[,] BarsSpUpKi = new int[100, 50];
        public int[] BarsSpDnGR = new int[100];
        public int[,] BarsSpDnNo = new int[100, 50];
        public int[,] BarsSpDnD = new int[100, 50];
        public int[,] BarsSpDnKi = new int[100, 50];
        /// <summary>
        /// Support group arrays are indexed 1..Spans+1, like SupportWeidth.
        /// </summary>
        public int[] BarsSuUpGR = new int[100];
        public int[,] BarsSuUpNo = new int[100, 50];
        public int[,] BarsSuUpD = new int[100, 50];
        public int[,] BarsSuUpKi = new int[100, 50];
        public int[] BarsSuDnGR = new int[100];
        public int[,] BarsSuDnNo = new int[100, 50];
        public int[,] BarsSuDnD = new int[100, 50];
        public int[,] BarsSuDnKi = new int[100, 50];

        // Stirrup groups: Dis = spacing (cm).
        public int[] ShearBarsSpGR = new int[100];
        public int[,] ShearBarsSpNo = new int[100, 50];
        public int[,] ShearBarsSpD = new int[100, 50];
        public int[,] ShearBarsSpDis = new int[100, 50];
        public int[,] ShearBarsSpKi = new int[100, 50];
        public int[] ShearBarsSuLGR = new int[100];
        public int[,] ShearBarsSuLNo = new int[100, 50];
        public int[,] ShearBarsSuLD = new int[100, 50];
        public int[,] ShearBarsSuLDis = new int[100, 50];
        public int[,] ShearBarsSuLKi = new int[100, 50];
        public int[] ShearBarsSuRGR = new int[100];
        public int[,] ShearBarsSuRNo = new int[100, 50];
        public int[,] ShearBarsSuRD = new int[100, 50];
        public int[,] ShearBarsSuRDis = new int[100, 50];
        public int[,] ShearBarsSuRKi = new int[100, 50];

        // Detailed bars and stirrups.
        public ReinforcementBars[] ReinforcementBar = new ReinforcementBars[1000];
        public int ReinforcementBarNumber;
        /// <summary>
        /// Drawn bars; each InGroup holds the index of its group in ReinforcementBar, which split
        /// and merge keep in step.
        /// </summary>
        public ReinforcementBarsD[] ReinforcementBarD = new ReinforcementBarsD[10000];
        public int ReinforcementBarNumberD;
        /// <summary>
        /// Stirrups with their span, group, sub-group and number; copied to and from the model but
        /// not changed by the bar tools.
        /// </summary>
        public Stirrups[] Stirrup = new Stirrups[10000];
        public int stirrupsNumber;

        // Analysis stations along the beam.
        public int SectionNumber;
        public double[] SectionDis = new double[2000];

        // Elevation extents written back by the sheet exporters.
        public double Minval, Maxval, MAXExtendS;

        #endregion

        #region State

        /// <summary>1 when the beam has edits that are not yet written to the model.</summary>
        public int TheFileIsChanged;
        /// <summary>Set by exporters and on host close: closing then neither saves nor prompts.</summary>
        public bool SuppressCloseSideEffects;
        /// <summary>Set by exporters that load a beam only to draw it; no view is built.</summary>
        public bool LoadForExportOnly;
        public bool ShowSupportColumnRebarAbove;
        public bool ShowSupportColumnRebarBelow;
        public JaezSectionForm DynamicSectionForm;

        /// <summary>
        /// Set on load when the model records a design load mode of 1 or more; LoadJaez then
        /// restores that load in detailing-only mode.
        /// </summary>
        public bool HasLastDesignSnapshot;
        /// <summary>
        /// Mode stored with the last design: 1 selects the load-case list, 4 the envelope and any
        /// other value the combinations.
        /// </summary>
        public int LastDesignPatternOrCombination;
        /// <summary>
        /// Zero-based positions of the load case and combination used; only the one matching the
        /// mode is applied.
        /// </summary>
        public int LastDesignLoadCaseIndex0;
        public int LastDesignLoadComboIndex0;
        public string LastDesignLoadName = "";
        public string LastDesignLoadFormula = "";
        public string LastDesignModeLabel = "";

        /// <summary>
        /// Fixed in the constructor: it hides the Design button and the load panel and makes
        /// LoadJaez recompute the required reinforcement for the stored design load.
        /// </summary>
        protected readonly bool DetailingOnlyMode;

        /// <summary>True when the designer works on a slab strip instead of a beam line.</summary>
        public bool IsStripDesignerSession { get { return Myglobals.ItIsStripDesigner == 1; } }

        /// <summary>The beam's name, or "B" and its index when it has none.</summary>
        public string SelectedBeamDisplayName
        {
            get
            {
                // E.g. an unnamed beam 7 reads B7; with no beam loaded the result is empty.
                JaezElements j = Jaez(SelectedJaezForDesign);
                if (j != null && !string.IsNullOrWhiteSpace(j.Name)) return j.Name;
                return SelectedJaezForDesign > 0 ? "B" + SelectedJaezForDesign.ToString(CultureInfo.InvariantCulture) : "";
            }
        }

        #endregion

        #region Controls

        private ToolStrip _tools;
        private ComboBox _beamBox;
        private RadioButton _byPattern, _byCombination, _byEnvelope;
        private ComboBox _loadBox;
        private DataGridView _table;
        private PictureBox _diagram;
        private Panel _glHost;
        private StatusStrip _status;
        private ToolStripStatusLabel _statusLabel;
        private SplitContainer _split;
        private BeamDesignerGlView _gl;
        /// <summary>
        /// True while code fills or selects the beam combo, so its SelectedIndexChanged handler
        /// does not load a beam.
        /// </summary>
        private bool _loadingUi;

        #endregion

        /// <summary>
        /// The parameterless form is the full designer, Design command included.
        /// </summary>
        public BeamDesignerForm()
            : this(false)
        {
        }

        /// <summary>
        /// True gives the detailing-only layout (no design commands).
        /// </summary>
        public BeamDesignerForm(bool detailingOnlyMode)
        {
            DetailingOnlyMode = detailingOnlyMode;
            Name = "BeamDesignerForm";
            Text = Myglobals.TheLanguage == 1 ? "مصمم الجوائز" : (Myglobals.TheLanguage == 2 ? "Расчёт балок" : "Beam Designer");
            BuildUi();
            // Registered at once, so the session knows this form even before it is shown; each
            // activation then puts back the designer's session globals.
            BeamDesignerSession.Attach(this);
            Activated += (s, e) => ActivateDesignerSessionGlobals();
            FormClosing += OnDesignerClosing;
            // On close the 3-D view is disposed before the form leaves the session.
            FormClosed += (s, e) =>
            {
                if (_gl != null) { _gl.Dispose(); _gl = null; }
                BeamDesignerSession.Detach(this);
            };
            Load += (s, e) => OnDesignerLoad();
        }

        protected override void Dispose(bool disposing)
        {
            // Forms made only for an export are disposed without being shown or closed.
            BeamDesignerSession.Detach(this);
            base.Dispose(disposing);
        }

        private void BuildUi()
        {
            // Layout is suspended while the controls are built and resumed once at the end.
            SuspendLayout();
            ClientSize = new Size(1100, 720);

            _tools = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            _beamBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
            _beamBox.SelectedIndexChanged += (s, e) =>
            {
                // Selections made by code and re-selecting the open beam are ignored; otherwise
                // pending edits are offered for saving, and Cancel keeps the current beam loaded.
                if (_loadingUi || _beamBox.SelectedItem == null) return;
                int ji = ((BeamItem)_beamBox.SelectedItem).Index;
                if (ji == SelectedJaezForDesign) return;
                if (!PromptAndFlushDirtyChanges()) return;
                LoadJaez(ji);
            };
            _tools.Items.Add(new ToolStripLabel(T("Beam", "الجائز", "Балка")));
            _tools.Items.Add(new ToolStripControlHost(_beamBox));
            if (!DetailingOnlyMode)
            {
                _tools.Items.Add(new ToolStripSeparator());
                _tools.Items.Add(new ToolStripButton(T("Design", "تصميم", "Расчёт"), null, (s, e) => RunDesign()));
            }
            // Save only writes pending edits into the model's beam entry; it asks nothing and does
            // nothing when there are no edits.
            _tools.Items.Add(new ToolStripButton(T("Save", "حفظ", "Сохранить"), null, (s, e) => FlushDirtyChangesSilent()));
            _tools.Items.Add(new ToolStripButton(T("Undo", "تراجع", "Отменить"), null, (s, e) => StepHistory(true)));
            _tools.Items.Add(new ToolStripButton(T("Redo", "إعادة", "Повторить"), null, (s, e) => StepHistory(false)));
            _tools.Items.Add(new ToolStripButton(T("Quantities", "الكميات", "Объёмы"), null, (s, e) => ShowQuantities()));
            _tools.Items.Add(new ToolStripButton(T("Location", "الموقع", "Расположение"), null, (s, e) => ShowToolWindow(new BeamLocationGlForm(this))));
            ToolStripDropDownButton bars = new ToolStripDropDownButton(T("Bars", "القضبان", "Стержни"));
            bars.DropDownItems.Add(AddBarMenu());
            bars.DropDownItems.AddRange(BarEditItems());
            _tools.Items.Add(bars);
            ToolStripDropDownButton rebar = new ToolStripDropDownButton(T("Reinforcement", "التسليح", "Армирование"));
            rebar.DropDownItems.AddRange(RebarClipboardItems());
            _tools.Items.Add(rebar);
            _tools.Items.Add(new ToolStripButton(T("Save design data", "حفظ بيانات التصميم", "Сохранить данные расчёта"), null, (s, e) => SaveDesignData()));
            _tools.Items.Add(new ToolStripButton(T("Open design data", "فتح بيانات التصميم", "Открыть данные расчёта"), null, (s, e) => OpenDesignData()));
            Controls.Add(_tools);

            // The load selector is hidden in detailing-only mode, where the load comes from the
            // beam's last design instead.
            Panel loads = new Panel { Dock = DockStyle.Top, Height = 30, Visible = !DetailingOnlyMode };
            _byPattern = new RadioButton { Text = T("Load case", "الحالة", "Загружение"), Left = 6, Top = 5, Width = 100 };
            _byCombination = new RadioButton { Text = T("Combination", "التركيب", "Сочетание"), Left = 110, Top = 5, Width = 100, Checked = true };
            _byEnvelope = new RadioButton { Text = T("Envelope", "الغلاف", "Огибающая"), Left = 214, Top = 5, Width = 100 };
            _loadBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 320, Top = 4, Width = 240 };
            // CheckedChanged fires for the radio being cleared and for the one being checked; the
            // Checked test refills the list once per switch.
            _byPattern.CheckedChanged += (s, e) => { if (_byPattern.Checked) FillLoadBox(); };
            _byCombination.CheckedChanged += (s, e) => { if (_byCombination.Checked) FillLoadBox(); };
            _byEnvelope.CheckedChanged += (s, e) => { if (_byEnvelope.Checked) FillLoadBox(); };
            loads.Controls.AddRange(new Control[] { _byPattern, _byCombination, _byEnvelope, _loadBox });
            Controls.Add(loads);

            _status = new StatusStrip();
            _statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            _status.Items.Add(_statusLabel);
            Controls.Add(_status);

            // The fill control is brought to the front so the docked tool strip, load panel and
            // status strip take their edges first and the split gets the space left.
            _split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            _table = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            _split.Panel1.Controls.Add(_table);

            TabControl views = new TabControl { Dock = DockStyle.Fill };
            TabPage elev = new TabPage(T("Elevation", "المقطع الطولي", "Фасад"));
            _diagram = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.White };
            // The elevation is redrawn on every resize.
            _diagram.Resize += (s, e) => DrawDiagram();
            _diagram.MouseClick += OnDiagramClick;
            elev.Controls.Add(_diagram);
            TabPage view3d = new TabPage(T("3D", "ثلاثي الأبعاد", "3D"));
            _glHost = new Panel { Dock = DockStyle.Fill, BackColor = Color.Black };
            view3d.Controls.Add(_glHost);
            views.TabPages.Add(elev);
            views.TabPages.Add(view3d);
            _split.Panel2.Controls.Add(views);
            Controls.Add(_split);
            _split.BringToFront();

            ResumeLayout(true);
        }

        /// <summary>
        /// Language 1 gives Arabic, 2 Russian and any other value English.
        /// </summary>
        private static string T(string en, string ar, string ru)
        {
            return Myglobals.TheLanguage == 1 ? ar : (Myglobals.TheLanguage == 2 ? ru : en);
        }

        /// <summary>
        /// Combo entry pairing a beam's model index with its shown name.
        /// </summary>
        private sealed class BeamItem
        {
            public int Index;
            public string Text;
            public override string ToString() { return Text; }
        }

        private static MainForm Main { get { return MainForm.TryGetMainForm(); } }

        /// <summary>
        /// Returns null for indexes outside 1..Jaez.Number or past the model array, so callers test
        /// for null instead of meeting range errors.
        /// </summary>
        private static JaezElements Jaez(int index)
        {
            MainForm mf = Main;
            if (mf == null || mf.JaezElement == null || index < 1 || index > MIBEZO.Jaez.Number || index >= mf.JaezElement.Length) return null;
            return mf.JaezElement[index];
        }

        private void OnDesignerLoad()
        {
            // Export-only forms skip all UI setup, the 3-D view included.
            if (LoadForExportOnly) return;
            _loadingUi = true;
            try
            {
                // Beams without a model entry are left out, so combo positions need not match beam
                // indexes; BeamItem.Index keeps the real one.
                _beamBox.Items.Clear();
                for (int i = 1; i <= MIBEZO.Jaez.Number; i++)
                {
                    JaezElements j = Jaez(i);
                    if (j == null) continue;
                    _beamBox.Items.Add(new BeamItem { Index = i, Text = string.IsNullOrWhiteSpace(j.Name) ? "B" + i.ToString(CultureInfo.InvariantCulture) : j.Name });
                }
            }
            finally { _loadingUi = false; }
            FillLoadBox();
            // Starts on the beam of the first selected frame; with no beams nothing is loaded.
            int start = FirstSelectedJaez();
            if (start > 0) LoadJaez(start);
            try
            {
                // A failure while creating or building the 3-D view leaves _gl null and the rest
                // of the form working.
                if (_gl == null && _glHost != null) _gl = new BeamDesignerGlView(this, _glHost);
                if (_gl != null) _gl.Rebuild(true);
            }
            catch (Exception) { _gl = null; }
        }

        /// <summary>
        /// The first beam that holds a selected frame, else beam 1; 0 when the model has none.
        /// </summary>
        private static int FirstSelectedJaez()
        {
            for (int i = 1; i <= MIBEZO.Jaez.Number; i++)
            {
                JaezElements j = Jaez(i);
                if (j == null) continue;
                for (int k = 1; k <= j.SpanNumber; k++)
                    for (int b = 1; b <= j.SpanBeamsNumber[k]; b++)
                    {
                        StructuralFrameElement f;
                        // Beams, spans and frames are scanned in order, so the lowest-numbered
                        // beam holding any selected frame wins.
                        if (StructuralModelAnalysisBridge.TryGetFrame(j.SpanBeams[k, b], out f) && f != null && f.Selected == 1)
                            return i;
                    }
            }
            return MIBEZO.Jaez.Number >= 1 ? 1 : 0;
        }

        private void FillLoadBox()
        {
            if (_loadBox == null) return;
            _loadBox.Items.Clear();
            if (_byPattern.Checked)
            {
                for (int i = 1; i <= LoadsCase.Number; i++)
                    _loadBox.Items.Add(LoadsStoreAccess.EnsureLoadCase(i).Name ?? ("Case " + i.ToString(CultureInfo.InvariantCulture)));
            }
            else if (_byCombination.Checked)
            {
                for (int i = 1; i <= LoadsCombination.Number; i++)
                    _loadBox.Items.Add(LoadsStoreAccess.EnsureLoadCombination(i).Name ?? ("Combo " + i.ToString(CultureInfo.InvariantCulture)));
            }
            // The envelope leaves the list empty and disabled; otherwise the first case or
            // combination is selected, and the list stays empty when the model has none.
            _loadBox.Enabled = !_byEnvelope.Checked;
            if (_loadBox.Items.Count > 0) _loadBox.SelectedIndex = 0;
        }

        private void SelectJaezInBox(int ji)
        {
            // The guard keeps the combo's handler from loading again the beam that is being
            // loaded.
            _loadingUi = true;
            try
            {
                foreach (object o in _beamBox.Items)
                    if (((BeamItem)o).Index == ji) { _beamBox.SelectedItem = o; break; }
            }
            finally { _loadingUi = false; }
        }

        /// <summary>
        /// Loads beam <paramref name="ji"/> into the working arrays and refreshes the views.
        /// </summary>
        private bool LoadJaez(int ji)
        {
            if (!TryLoadJaezForExport(ji)) return false;
            SelectJaezInBox(ji);
            // Detailing has no design command: the figures of the beam's last design are worked
            // out again for the load it was designed for.
            if (DetailingOnlyMode && HasLastDesignSnapshot)
            {
                (LastDesignPatternOrCombination == 4 ? _byEnvelope : (LastDesignPatternOrCombination == 1 ? _byPattern : _byCombination)).Checked = true;
                // Checking the radio above already ran FillLoadBox, so the list holds cases or
                // combinations when this index is applied; an index past the end leaves the first
                // entry selected.
                int load = LastDesignPatternOrCombination == 1 ? LastDesignLoadCaseIndex0 : LastDesignLoadComboIndex0;
                if (load < _loadBox.Items.Count) _loadBox.SelectedIndex = load;
                BeamDesignEngine.CalculateRequiredReinforcement(this);
            }
            // A freshly loaded beam starts clean, with no pending changes and an empty undo list;
            // then the temp files, table, diagram, 2-D view and status bar are rebuilt from the
            // new arrays.
            TheFileIsChanged = 0;
            _undo.Clear();
            MakeTempFiles();
            FillInTable();
            DrawDiagram();
            Render2d();
            UpdateDesignStatusBar();
            return true;
        }

        /// <summary>
        /// Reads beam <paramref name="ji"/> (geometry, sections, bar groups, detailed bars and
        /// stirrups) from the model into the working arrays. False when there is no such beam.
        /// </summary>
        public bool TryLoadJaezForExport(int ji)
        {
            JaezElements j = Jaez(ji);
            // Beams without spans are refused before any working array is touched.
            if (j == null || j.SpanNumber < 1) return false;
            // Attached again here because exporters call this method on forms that never run their
            // UI load.
            BeamDesignerSession.Attach(this);
            SelectedJaezForDesign = ji;
            // E.g. a 120-span beam is loaded as its first 98 spans.
            Spans = Math.Min(j.SpanNumber, 98);

            for (int t = 1; t <= Spans; t++)
            {
                BeamLength[t] = Math.Round(j.SpanLength[t], 3);
                SpanSection[t] = j.SpanSection[t];
                SpanCoverTop[t] = j.SpanCoverTop[t];
                SpanCoverBottom[t] = j.SpanCoverBottom[t];
                SpanCoverLeft[t] = j.SpanCoverLeft[t];
                SpanCoverRight[t] = j.SpanCoverRight[t];
                // Support widths come from the frame connectivity, here for supports 1..Spans and
                // after the loop for the last one.
                SupportWeidth[t] = FrameConnectivityEndOffsets.ResolveJaezSupportWidthMeters(j, t);
                StructuralSection ss;
                // When the section cannot be found, the span gets zero sizes and an empty
                // designation instead of failing the load.
                bool has = SectionStoreAccess.TryGetSection(SpanSection[t], out ss) && ss != null;
                SpanWidth[t] = has ? ss.B : 0.0;
                SpanHeight[t] = has ? ss.D : 0.0;
                SpanBF[t] = has ? ss.BF : 0.0;
                SpanTF[t] = has ? ss.TF : 0.0;
                SpanTW[t] = has ? ss.TW : 0.0;
                SpanTWB[t] = has ? ss.TWB : 0.0;
                SpanRotated33[t] = has ? ss.Rotated33 : 0;
                SpanRotated22[t] = has ? ss.Rotated22 : 0;
                SpanSEC[t] = has ? ss.Designation : string.Empty;
                SpanWidth0[t] = SpanWidth[t];
            }
            SupportWeidth[Spans + 1] = FrameConnectivityEndOffsets.ResolveJaezSupportWidthMeters(j, Spans + 1);

            // Per-span bar and stirrup groups, copied alongside the three shear zones and their
            // two X bounds.
            for (int t = 1; t <= Spans; t++)
            {
                ReadGroups(j.BarsSpUpGR[t], t, BarsSpUpGR, (i, g) => { BarsSpUpNo[i, g] = j.BarsSpUpNo[i, g]; BarsSpUpD[i, g] = j.BarsSpUpD[i, g]; BarsSpUpKi[i, g] = j.BarsSpUpKi[i, g]; });
                ReadGroups(j.BarsSpDnGR[t], t, BarsSpDnGR, (i, g) => { BarsSpDnNo[i, g] = j.BarsSpDnNo[i, g]; BarsSpDnD[i, g] = j.BarsSpDnD[i, g]; BarsSpDnKi[i, g] = j.BarsSpDnKi[i, g]; });
                ReadGroups(j.ShearBarsSpGR[t], t, ShearBarsSpGR, (i, g) => { ShearBarsSpNo[i, g] = j.ShearBarsSpNo[i, g]; ShearBarsSpD[i, g] = j.ShearBarsSpD[i, g]; ShearBarsSpDis[i, g] = j.ShearBarsSpDis[i, g]; ShearBarsSpKi[i, g] = j.ShearBarsSpKi[i, g]; });
                for (int z = 1; z <= 3; z++)
                {
                    SpanShearDis[t, z] = j.SpanShearDis[t, z];
                    SpanShearZ1[t, z] = j.SpanShearZ1[t, z];
                    SpanShearZ2[t, z] = j.SpanShearZ2[t, z];
                    SpanShearDisSelected[t, z] = 0;
                }
                SpanShearX[t, 1] = j.SpanShearX[t, 1];
                SpanShearX[t, 2] = j.SpanShearX[t, 2];
            }
            // The support loop runs to Spans + 1 so the last support's groups are read too.
            for (int t = 1; t <= Spans + 1; t++)
            {
                ReadGroups(j.BarsSuUpGR[t], t, BarsSuUpGR, (i, g) => { BarsSuUpNo[i, g] = j.BarsSuUpNo[i, g]; BarsSuUpD[i, g] = j.BarsSuUpD[i, g]; BarsSuUpKi[i, g] = j.BarsSuUpKi[i, g]; });
                ReadGroups(j.BarsSuDnGR[t], t, BarsSuDnGR, (i, g) => { BarsSuDnNo[i, g] = j.BarsSuDnNo[i, g]; BarsSuDnD[i, g] = j.BarsSuDnD[i, g]; BarsSuDnKi[i, g] = j.BarsSuDnKi[i, g]; });
                ReadGroups(j.ShearBarsSuLGR[t], t, ShearBarsSuLGR, (i, g) => { ShearBarsSuLNo[i, g] = j.ShearBarsSuLNo[i, g]; ShearBarsSuLD[i, g] = j.ShearBarsSuLD[i, g]; ShearBarsSuLDis[i, g] = j.ShearBarsSuLDis[i, g]; ShearBarsSuLKi[i, g] = j.ShearBarsSuLKi[i, g]; });
                ReadGroups(j.ShearBarsSuRGR[t], t, ShearBarsSuRGR, (i, g) => { ShearBarsSuRNo[i, g] = j.ShearBarsSuRNo[i, g]; ShearBarsSuRD[i, g] = j.ShearBarsSuRD[i, g]; ShearBarsSuRDis[i, g] = j.ShearBarsSuRDis[i, g]; ShearBarsSuRKi[i, g] = j.ShearBarsSuRKi[i, g]; });
            }

            // Counts read from the model are capped at the array size minus one, since slot 0 is
            // unused; entries past the cap are dropped.
            ReinforcementBarNumber = Math.Min(j.ReinforcementBarNumber, ReinforcementBar.Length - 1);
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                ReinforcementBars b = new ReinforcementBars();
                b.Diameter = j.ReinforcementDiameter[i];
                b.Number = j.ReinforcementNumber[i];
                b.Kind = j.ReinforcementKind[i];
                b.Level = j.ReinforcementLevel[i];
                b.InSpan = j.ReinforcementInSpan[i];
                // Point counts are capped the same way, at PointSlots - 1.
                b.PointNumbers = Math.Min(j.ReinforcementPointNumbers[i], ReinforcementBars.PointSlots - 1);
                for (int p = 1; p <= b.PointNumbers; p++)
                {
                    b.PointXR[p] = j.ReinforcementPointXR[i, p];
                    b.PointYR[p] = j.ReinforcementPointYR[i, p];
                    b.PointZR[p] = j.ReinforcementPointZR[i, p];
                    b.PartLength[p] = j.ReinforcementPartLength[i, p];
                }
                b.Angel[1] = j.ReinforcementAngel[i, 1];
                b.Angel[2] = j.ReinforcementAngel[i, 2];
                ReinforcementBar[i] = b;
            }

            ReinforcementBarNumberD = Math.Min(j.ReinforcementBarNumberD, ReinforcementBarD.Length - 1);
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD b = new ReinforcementBarsD();
                b.Diameter = j.ReinforcementDiameterD[i];
                b.Kind = j.ReinforcementKindD[i];
                b.InGroup = j.ReinforcementInGroupD[i];
                b.PointNumbers = Math.Min(j.ReinforcementPointNumbersD[i], ReinforcementBars.PointSlots - 1);
                for (int p = 1; p <= b.PointNumbers; p++)
                {
                    b.PointXR[p] = j.ReinforcementPointXRD[i, p];
                    b.PointYR[p] = j.ReinforcementPointYRD[i, p];
                    b.PointZR[p] = j.ReinforcementPointZRD[i, p];
                }
                ReinforcementBarD[i] = b;
            }

            stirrupsNumber = Math.Min(j.stirrupsNumber, Stirrup.Length - 1);
            for (int i = 1; i <= stirrupsNumber; i++)
            {
                Stirrups s = new Stirrups();
                s.InSpan = j.stirrupInSpan[i];
                s.InGroup = j.stirrupInGroup[i];
                s.InGroupSub = j.stirrupInGroupSub[i];
                s.InNum = j.stirrupInNum[i];
                s.Diameter = j.stirrupDiameter[i];
                s.PointNumbers = Math.Min(j.stirrupPointNumbers[i], s.PointXR.Length - 1);
                for (int p = 1; p <= s.PointNumbers; p++)
                {
                    s.PointXR[p] = j.stirrupPointXR[i, p];
                    s.PointYR[p] = j.stirrupPointYR[i, p];
                    s.PointZR[p] = j.stirrupPointZR[i, p];
                }
                Stirrup[i] = s;
            }

            SectionNumber = Math.Min(j.SectionNumber, SectionDis.Length - 1);
            for (int i = 1; i <= SectionNumber; i++) SectionDis[i] = j.SectionDis[i];

            // A stored mode of 0 or less means the beam has no recorded design.
            HasLastDesignSnapshot = j.DesignLoadMode >= 1;
            LastDesignPatternOrCombination = j.DesignLoadMode;
            LastDesignLoadCaseIndex0 = j.DesignLoadCaseIndex0;
            LastDesignLoadComboIndex0 = j.DesignLoadComboIndex0;
            LastDesignLoadName = j.DesignLoadName ?? "";
            LastDesignLoadFormula = j.DesignLoadFormula ?? "";
            LastDesignModeLabel = j.DesignModeLabel ?? "";
            EnsureAllBarsInSpan();
            return true;
        }

        /// <summary>
        /// Stores the count clamped to 0..49 and reads each group through the callback, e.g. a
        /// count of 60 stores 49 and reads groups 1..49, while -2 stores 0 and reads none.
        /// </summary>
        private static void ReadGroups(int count, int index, int[] groups, Action<int, int> readGroup)
        {
            groups[index] = Math.Max(0, Math.Min(count, 49));
            for (int g = 1; g <= groups[index]; g++) readGroup(index, g);
        }

        /// <summary>
        /// Writes the working arrays of the current beam back to the model.
        /// </summary>
        private void SaveToJaez()
        {
            // Does nothing when the open beam index no longer names a model beam.
            JaezElements j = Jaez(SelectedJaezForDesign);
            if (j == null) return;
            // Per span only covers, group tables and shear zones are written; lengths and sections
            // stay as the model has them.
            for (int t = 1; t <= Spans; t++)
            {
                j.SpanCoverTop[t] = SpanCoverTop[t];
                j.SpanCoverBottom[t] = SpanCoverBottom[t];
                j.SpanCoverLeft[t] = SpanCoverLeft[t];
                j.SpanCoverRight[t] = SpanCoverRight[t];
                j.BarsSpUpGR[t] = BarsSpUpGR[t];
                for (int g = 1; g <= BarsSpUpGR[t]; g++) { j.BarsSpUpNo[t, g] = BarsSpUpNo[t, g]; j.BarsSpUpD[t, g] = BarsSpUpD[t, g]; j.BarsSpUpKi[t, g] = BarsSpUpKi[t, g]; }
                j.BarsSpDnGR[t] = BarsSpDnGR[t];
                for (int g = 1; g <= BarsSpDnGR[t]; g++) { j.BarsSpDnNo[t, g] = BarsSpDnNo[t, g]; j.BarsSpDnD[t, g] = BarsSpDnD[t, g]; j.BarsSpDnKi[t, g] = BarsSpDnKi[t, g]; }
                j.ShearBarsSpGR[t] = ShearBarsSpGR[t];
                for (int g = 1; g <= ShearBarsSpGR[t]; g++) { j.ShearBarsSpNo[t, g] = ShearBarsSpNo[t, g]; j.ShearBarsSpD[t, g] = ShearBarsSpD[t, g]; j.ShearBarsSpDis[t, g] = ShearBarsSpDis[t, g]; j.ShearBarsSpKi[t, g] = ShearBarsSpKi[t, g]; }
                for (int z = 1; z <= 3; z++)
                {
                    j.SpanShearDis[t, z] = SpanShearDis[t, z];
                    j.SpanShearZ1[t, z] = SpanShearZ1[t, z];
                    j.SpanShearZ2[t, z] = SpanShearZ2[t, z];
                }
                j.SpanShearX[t, 1] = SpanShearX[t, 1];
                j.SpanShearX[t, 2] = SpanShearX[t, 2];
            }
            for (int t = 1; t <= Spans + 1; t++)
            {
                j.BarsSuUpGR[t] = BarsSuUpGR[t];
                for (int g = 1; g <= BarsSuUpGR[t]; g++) { j.BarsSuUpNo[t, g] = BarsSuUpNo[t, g]; j.BarsSuUpD[t, g] = BarsSuUpD[t, g]; j.BarsSuUpKi[t, g] = BarsSuUpKi[t, g]; }
                j.BarsSuDnGR[t] = BarsSuDnGR[t];
                for (int g = 1; g <= BarsSuDnGR[t]; g++) { j.BarsSuDnNo[t, g] = BarsSuDnNo[t, g]; j.BarsSuDnD[t, g] = BarsSuDnD[t, g]; j.BarsSuDnKi[t, g] = BarsSuDnKi[t, g]; }
                j.ShearBarsSuLGR[t] = ShearBarsSuLGR[t];
                for (int g = 1; g <= ShearBarsSuLGR[t]; g++) { j.ShearBarsSuLNo[t, g] = ShearBarsSuLNo[t, g]; j.ShearBarsSuLD[t, g] = ShearBarsSuLD[t, g]; j.ShearBarsSuLDis[t, g] = ShearBarsSuLDis[t, g]; j.ShearBarsSuLKi[t, g] = ShearBarsSuLKi[t, g]; }
                j.ShearBarsSuRGR[t] = ShearBarsSuRGR[t];
                for (int g = 1; g <= ShearBarsSuRGR[t]; g++) { j.ShearBarsSuRNo[t, g] = ShearBarsSuRNo[t, g]; j.ShearBarsSuRD[t, g] = ShearBarsSuRD[t, g]; j.ShearBarsSuRDis[t, g] = ShearBarsSuRDis[t, g]; j.ShearBarsSuRKi[t, g] = ShearBarsSuRKi[t, g]; }
            }

            j.ReinforcementBarNumber = ReinforcementBarNumber;
            for (int i = 1; i <= ReinforcementBarNumber; i++)
            {
                // An empty slot is written as a blank group so the model's count and its entries
                // stay aligned.
                ReinforcementBars b = ReinforcementBar[i] ?? new ReinforcementBars();
                j.ReinforcementDiameter[i] = b.Diameter;
                j.ReinforcementNumber[i] = b.Number;
                j.ReinforcementKind[i] = b.Kind;
                j.ReinforcementLevel[i] = b.Level;
                j.ReinforcementInSpan[i] = b.InSpan;
                j.ReinforcementPointNumbers[i] = b.PointNumbers;
                for (int p = 1; p <= b.PointNumbers; p++)
                {
                    j.ReinforcementPointXR[i, p] = b.PointXR[p];
                    j.ReinforcementPointYR[i, p] = b.PointYR[p];
                    j.ReinforcementPointZR[i, p] = b.PointZR[p];
                    j.ReinforcementPartLength[i, p] = b.PartLength[p];
                }
                j.ReinforcementAngel[i, 1] = b.Angel[1];
                j.ReinforcementAngel[i, 2] = b.Angel[2];
            }
            j.ReinforcementBarNumberD = ReinforcementBarNumberD;
            for (int i = 1; i <= ReinforcementBarNumberD; i++)
            {
                ReinforcementBarsD b = ReinforcementBarD[i] ?? new ReinforcementBarsD();
                j.ReinforcementDiameterD[i] = b.Diameter;
                j.ReinforcementKindD[i] = b.Kind;
                j.ReinforcementInGroupD[i] = b.InGroup;
                j.ReinforcementPointNumbersD[i] = b.PointNumbers;
                for (int p = 1; p <= b.PointNumbers; p++)
                {
                    j.ReinforcementPointXRD[i, p] = b.PointXR[p];
                    j.ReinforcementPointYRD[i, p] = b.PointYR[p];
                    j.ReinforcementPointZRD[i, p] = b.PointZR[p];
                }
            }
            j.stirrupsNumber = stirrupsNumber;
            for (int i = 1; i <= stirrupsNumber; i++)
            {
                Stirrups s = Stirrup[i] ?? new Stirrups();
                j.stirrupInSpan[i] = s.InSpan;
                j.stirrupInGroup[i] = s.InGroup;
                j.stirrupInGroupSub[i] = s.InGroupSub;
                j.stirrupInNum[i] = s.InNum;
                j.stirrupDiameter[i] = s.Diameter;
                j.stirrupPointNumbers[i] = s.PointNumbers;
                for (int p = 1; p <= s.PointNumbers; p++)
                {
                    j.stirrupPointXR[i, p] = s.PointXR[p];
                    j.stirrupPointYR[i, p] = s.PointYR[p];
                    j.stirrupPointZR[i, p] = s.PointZR[p];
                }
            }
        }

        /// <summary>
        /// Writes pending edits to the model without asking.
        /// </summary>
        public void FlushDirtyChangesSilent()
        {
            // Nothing is written without edits or without a beam; after writing, the project-wide
            // flag is raised so the project itself counts as changed.
            if (TheFileIsChanged == 0 || SelectedJaezForDesign < 1) return;
            SaveToJaez();
            TheFileIsChanged = 0;
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Asks whether pending edits are saved. False when the user cancels.
        /// </summary>
        public bool PromptAndFlushDirtyChanges()
        {
            // SuppressCloseSideEffects skips the question as if there were nothing to save.
            if (TheFileIsChanged == 0 || SuppressCloseSideEffects) return true;
            DialogResult r = MessageBox.Show(this,
                T("Save the changes to this beam?", "حفظ التعديلات على هذا الجائز؟", "Сохранить изменения балки?"),
                Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (r == DialogResult.Cancel) return false;
            // No clears the pending flag without writing, so the edits left in the working arrays
            // are lost at the next load.
            if (r == DialogResult.Yes) FlushDirtyChangesSilent();
            else TheFileIsChanged = 0;
            return true;
        }

        private void OnDesignerClosing(object sender, FormClosingEventArgs e)
        {
            // Export-only and suppressed forms close without asking; otherwise Cancel in the
            // prompt keeps the form open.
            if (SuppressCloseSideEffects || LoadForExportOnly) return;
            if (!PromptAndFlushDirtyChanges()) e.Cancel = true;
        }
    }
}
