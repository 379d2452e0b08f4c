/*
 * Adds two on-demand parts to the stair designer form: a property-grid panel that takes the place
 * of two group boxes, and a 3D preview box with extra toolbar buttons placed after
 * toolStripButton4. It also exposes read-only Gl* accessors that a StairDesignerGlView can read
 * stair geometry and reinforcement from. Most accessors fall back to defaults when a value is
 * unset, out of range or unparseable. The Ensure* builders return early once their controls exist,
 * so they can be called repeatedly. ToggleGl3dView calls EnsureGl3dUi before switching workspaces.
 * The supports menu keeps each rebar option tied to its element option, and the 3D view is rebuilt
 * only while the 3D workspace is active.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using MIBEZO.Classes;
using MIBEZO.Core.Model;


namespace MIBEZO
{
    public partial class StairForm : Form
    {
        Panel _stairPropHost;
        PropertyGrid _stairGrid;
        /// <summary>
        /// True while a grid refresh has been posted with BeginInvoke and has not yet run, so a
        /// burst of refresh requests collapses into one repaint.
        /// </summary>
        bool _propRefreshQueued;

        System.Windows.Forms.PictureBox _pictureBoxGl;
        StairDesignerGlView _glView;
        System.Windows.Forms.ToolStripButton _tsbViewGl3d;
        System.Windows.Forms.ToolStripButton _tsbOrtho;
        System.Windows.Forms.ToolStripButton _tsbPersp;
        System.Windows.Forms.ToolStripButton _tsbSide;
        System.Windows.Forms.ToolStripButton _tsbReport;
        System.Windows.Forms.ToolStripDropDownButton _tsbSupports;
        System.Windows.Forms.ToolStripMenuItem _miColumns;
        System.Windows.Forms.ToolStripMenuItem _miBeams;
        System.Windows.Forms.ToolStripMenuItem _miColRebar;
        System.Windows.Forms.ToolStripMenuItem _miBeamRebar;
        /// <summary>
        /// Read by SetGlProjection and SupportCheckChanged, which render or rebuild the 3D view
        /// only while this is true.
        /// </summary>
        bool _gl3dActive;
        /// <summary>
        /// Re-entrancy guard for SupportCheckChanged: setting a menu item's Checked inside the
        /// handler raises CheckedChanged again, and this flag makes those nested calls return at
        /// once.
        /// </summary>
        bool _syncSupportChecks;
        /// <summary>
        /// Static icon fields are shared by every StairForm instance rather than held per form.
        /// </summary>
        static System.Drawing.Bitmap _iconShape;
        static System.Drawing.Bitmap _iconLoads;
        static System.Drawing.Bitmap _iconMoment;
        static System.Drawing.Bitmap _iconReactions;
        static System.Drawing.Bitmap _iconRebar;
        static System.Drawing.Bitmap _iconCube;
        static System.Drawing.Bitmap _iconOrtho;
        static System.Drawing.Bitmap _iconPersp;
        static System.Drawing.Bitmap _iconSide;
        static System.Drawing.Bitmap _iconSupports;

        /// <summary>
        /// GlLongitudinalBarN and GlLongitudinalBarD read these arrays from index 1 upward, so
        /// element 0 is not used as a bar entry there.
        /// </summary>
        public int[] SpanBarsNUP;
        public int[] SpanBarsDUP;
        public int[] SpanBarsNDN;
        public int[] SpanBarsDDN;
        public int[] SupportBarsNUP;
        public int[] SupportBarsDUP;
        public int[] SupportBarsNDN;
        public int[] SupportBarsDDN;
        double AllZ;
        double MinZ;
        double MaxZ;
        double[] SpanLength2d;
        double[] SpanLength3d;
        double AllL;
        double MaidaLength;
        int section;
        int IfAnalysisBeam;
        int ItIsLoaded;
        public int TheFileIsChanged;
        public bool SuppressCloseSideEffects;
        int SelectedJaez;
        int AnyDiagram;
        public double AlValue;
        double Xtest;
        double Ytest;
        public int SelectedSpan;
        bool result;
        public string KindForBars;
        float startX2d;
        float startY2d;
        double Zoom2d;
        int _secN;
        double[] _secZ;
        double[] _secSpan;
        double _secMinZ;
        double _secAllZ;
        double _secAllL;
        double _secThick;
        int _selectedLongBar;
        int _borrowN;
        double[] _borrowZ;
        double[] _borrowSpan;
        double _borrowMinZ;
        double _borrowAllZ;
        double _borrowAllL;
        int LongitudinalBarsNumber;
        double[] ThicknessLineX1;
        double[] ThicknessLineY1;
        double[] ThicknessLineX2;
        double[] ThicknessLineY2;
        double[] ReinforcementLineX1T;
        double[] ReinforcementLineY1T;
        double[] ReinforcementLineX2T;
        double[] ReinforcementLineY2T;
        double[] ReinforcementLineX1T1;
        double[] ReinforcementLineY1T1;
        double[] ReinforcementLineX2T1;
        double[] ReinforcementLineY2T1;
        double[] ReinforcementLineX1B;
        double[] ReinforcementLineY1B;
        double[] ReinforcementLineX2B;
        double[] ReinforcementLineY2B;
        double[] ReinforcementLineX1B1;
        double[] ReinforcementLineY1B1;
        double[] ReinforcementLineX2B1;
        double[] ReinforcementLineY2B1;
        double StepsBarsD;
        int StepsBarsPerMeter;
        double StepsBarsDSh;
        int[] ShearBarsT;
        int[] ShearBarsNT;
        double[] ShearBarsDT;
        double[,] ShearBarXT;
        double[,] ShearBarYT;
        double[,] ShearBarDT;
        int[] ShearBarsB;
        int[] ShearBarsNB;
        double[] ShearBarsDB;
        double[,] ShearBarXB;
        double[,] ShearBarYB;
        double[,] ShearBarDB;
        int NDamj;
        double DiameterUP;
        double DiameterDN;
        int BarNumUP;
        int BarNumDN;
        double ShahetLength;
        double[,] ResultValue1D;
        double[,] ResultValue2D;
        double[,] ResultValue3D;
        double[,] ResultValue4D;
        double[,] ResultValue5D;
        double[,] ResultValue6D;
        double[,] ResultValue7D;
        double[,] ResultValue8D;
        double[,] ResultValue9D;
        double[,] PNodeReactionsD;
        double[] MomentUpSp;
        double[] MomentDnSp;
        double[] MomentUpSu;
        double[] MomentDnSu;
        bool _layoutBusy;
        System.Drawing.Size _lastDiagramSize;
        /// <summary>
        /// Static, so this document and layer reference are shared by all StairForm instances.
        /// </summary>
        public static Autodesk.AutoCAD.Interop.AcadDocument gbl_doc;
        public static Autodesk.AutoCAD.Interop.Common.AcadLayer SwitchLayer;
        double[] Point1;
        double[] Point2;
        double[] Point3;

        System.Windows.Forms.Label label1;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.TextBox textBox1;
        System.Windows.Forms.TextBox textBox2;
        System.Windows.Forms.TextBox textBox3;
        System.Windows.Forms.TextBox textBox4;
        System.Windows.Forms.TextBox textBox5;
        System.Windows.Forms.Label label5;
        System.Windows.Forms.TextBox textBox6;
        System.Windows.Forms.Label label6;
        System.Windows.Forms.PictureBox pictureBox1;
        System.Windows.Forms.DataGridView SpansData;
        System.Windows.Forms.Button button11;
        System.Windows.Forms.Button button9;
        System.Windows.Forms.ToolStrip toolStrip4;
        System.Windows.Forms.ToolStripButton toolStripButton22;
        System.Windows.Forms.ToolStripButton toolStripButton30;
        System.Windows.Forms.ToolStripButton toolStripButton29;
        System.Windows.Forms.ToolStripButton toolStripButton28;
        System.Windows.Forms.ToolStripButton toolStripButton27;
        System.Windows.Forms.ToolStripButton toolStripButton26;
        System.Windows.Forms.ToolStripButton toolStripButton23;
        System.Windows.Forms.ToolStripButton toolStripButton32;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        System.Windows.Forms.ToolStripButton toolStripButton31;
        System.Windows.Forms.GroupBox groupBox7;
        System.Windows.Forms.ComboBox comboBox5;
        System.Windows.Forms.RadioButton radioButton10;
        System.Windows.Forms.RadioButton radioButton11;
        System.Windows.Forms.ComboBox comboBox4;
        System.Windows.Forms.GroupBox groupBox1;
        System.Windows.Forms.ToolStripButton toolStripButton2;
        System.Windows.Forms.ToolStripButton toolStripButton1;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn14;
        System.Windows.Forms.GroupBox groupBox3;
        System.Windows.Forms.TextBox textBox7;
        System.Windows.Forms.Label label7;
        System.Windows.Forms.ToolStrip toolStrip1;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        System.Windows.Forms.ToolStripButton toolStripButton3;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        System.Windows.Forms.ToolStripButton toolStripButton10;
        System.Windows.Forms.ToolStripButton toolStripButton21;
        System.Windows.Forms.ToolStripButton toolStripButton4;
        System.Windows.Forms.Button button1;
        System.Windows.Forms.ComboBox comboBox1;
        System.Windows.Forms.GroupBox groupBox4;
        System.Windows.Forms.Button button2;
        System.Windows.Forms.GroupBox groupBox5;
        System.Windows.Forms.GroupBox groupBox8;
        System.Windows.Forms.Label label12;
        System.Windows.Forms.Label label13;
        System.Windows.Forms.TextBox textBox10;
        System.Windows.Forms.Label label10;
        System.Windows.Forms.Label label11;
        System.Windows.Forms.TextBox textBox8;
        System.Windows.Forms.GroupBox groupBox6;
        System.Windows.Forms.Label label9;
        System.Windows.Forms.Label label8;
        System.Windows.Forms.TextBox textBox9;
        System.Windows.Forms.GroupBox groupBox9;
        System.Windows.Forms.GroupBox groupBox10;
        System.Windows.Forms.Label label14;
        System.Windows.Forms.Label label15;
        System.Windows.Forms.TextBox textBox11;
        System.Windows.Forms.Label label16;
        System.Windows.Forms.Label label17;
        System.Windows.Forms.TextBox textBox12;
        System.Windows.Forms.GroupBox groupBox11;
        System.Windows.Forms.Label label18;
        System.Windows.Forms.Label label19;
        System.Windows.Forms.TextBox textBox13;
        System.Windows.Forms.Label label20;
        System.Windows.Forms.Label label21;
        System.Windows.Forms.TextBox textBox14;
        System.Windows.Forms.Label label26;
        System.Windows.Forms.Label label25;
        System.Windows.Forms.Label label24;
        System.Windows.Forms.Label label23;
        System.Windows.Forms.Label label22;
        System.Windows.Forms.ToolStripButton toolStripButton5;

        /// <summary>
        /// Builds the property-grid host only once; it returns early when the grid already exists
        /// or when groupBox2 has not been created yet, so it is safe to call before and after
        /// designer setup. The grid edits a StairSheet built over this form, and button1 and
        /// button2 are moved into a strip docked at the bottom of the host.
        /// </summary>
        void EnsureStairPropertyGrid()
        {
            if (_stairGrid != null || groupBox2 == null)
            {
                return;
            }

            _stairPropHost = new Panel();
            _stairPropHost.Name = "stairPropertyHost";
            _stairPropHost.BackColor = SystemColors.Control;

            Panel buttons = new Panel();
            buttons.Name = "stairPropertyCommands";
            buttons.Height = 36;
            buttons.Dock = DockStyle.Bottom;
            // Each button is detached from its current container before being placed in the new
            // strip, at fixed offsets 8 and 90 pixels from the left.
            if (button1.Parent != null) button1.Parent.Controls.Remove(button1);
            if (button2.Parent != null) button2.Parent.Controls.Remove(button2);
            button1.Location = new Point(8, 6);
            button2.Location = new Point(90, 6);
            buttons.Controls.Add(button1);
            buttons.Controls.Add(button2);

            _stairGrid = new PropertyGrid();
            _stairGrid.Name = "stairPropertyGrid";
            _stairGrid.Dock = DockStyle.Fill;
            _stairGrid.ToolbarVisible = false;
            _stairGrid.HelpVisible = true;
            _stairGrid.PropertySort = PropertySort.Categorized;
            _stairGrid.SelectedObject = new StairSheet(this);

            // The grid is added before the bottom strip on purpose. WinForms docks the later-added
            // control first, so the strip claims its 36 pixels and the Fill-docked grid takes only
            // the space that remains.
            _stairPropHost.Controls.Add(_stairGrid);
            _stairPropHost.Controls.Add(buttons);
            Controls.Add(_stairPropHost);
            // The host is brought in front of the form's other controls, and the two group boxes
            // are then hidden so that only the new panel shows in that area.
            _stairPropHost.BringToFront();

            if (groupBox2 != null) groupBox2.Visible = false;
            if (groupBox4 != null) groupBox4.Visible = false;
        }

        /// <summary>
        /// Posts a grid refresh to run after the current message instead of refreshing at once. It
        /// does nothing when the grid is missing or disposed, or when a refresh is already queued,
        /// so several property changes in one pass cause only one repaint.
        /// </summary>
        void RefreshStairPropertyGrid()
        {
            if (_stairGrid == null || _stairGrid.IsDisposed || _propRefreshQueued)
            {
                return;
            }

            _propRefreshQueued = true;
            try
            {
                BeginInvoke(() =>
                {
                    // The flag is cleared before refreshing, so a change made while the refresh
                    // runs can queue another one. The disposed check is repeated because the form
                    // may close between posting and running.
                    _propRefreshQueued = false;
                    if (_stairGrid != null && !_stairGrid.IsDisposed)
                    {
                        _stairGrid.Refresh();
                    }
                });
            }
            catch
            {
                // BeginInvoke throws when the window handle has not been created yet. Clearing the
                // flag here lets a later call try again instead of leaving refreshes blocked for
                // good.
                _propRefreshQueued = false;
            }
        }

        /// <summary>
        /// Sets the step count and recalculates everything that depends on it. A value below 1
        /// becomes 1, so 0 or -3 both apply as a single step. If textBox2 already shows that
        /// number, nothing is marked dirty or recalculated.
        /// </summary>
        void ApplyStepsNumber(int steps)
        {
            if (steps < 1)
            {
                steps = 1;
            }
            if (textBox2.Text == steps.ToString())
            {
                return;
            }

            // The form is marked dirty and textBox2 is written before the recalculation chain
            // runs. That chain always runs in this order: GetSteps, CalculatBars,
            // CalculatLongitudinalBars, ApplyDesignedBarCountsToLongitudinal, then DrawDiagram.
            MarkStairDesignerDirty();
            textBox2.Text = steps.ToString();
            GetSteps();
            CalculatBars();
            CalculatLongitudinalBars();
            ApplyDesignedBarCountsToLongitudinal();
            DrawDiagram();
            // Any failure while rebuilding the 3D preview is swallowed, so the recalculated 2D
            // diagram still stands.
            try
            {
                RebuildGlPreview();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each of these GlShow* flags reads false until EnsureGl3dUi has created the supports menu
        /// items.
        /// </summary>
        public bool GlShowColumns
        {
            get
            {
                return _miColumns != null && _miColumns.Checked;
            }
        }

        public bool GlShowBeams
        {
            get
            {
                return _miBeams != null && _miBeams.Checked;
            }
        }

        public bool GlShowColumnRebar
        {
            get
            {
                return _miColRebar != null && _miColRebar.Checked;
            }
        }

        public bool GlShowBeamRebar
        {
            get
            {
                return _miBeamRebar != null && _miBeamRebar.Checked;
            }
        }

        /// <summary>
        /// True when any one of the four support options is checked. The 3D view can use this
        /// single test to decide whether any support geometry is wanted.
        /// </summary>
        public bool GlShowSupports
        {
            get
            {
                return GlShowColumns || GlShowBeams || GlShowColumnRebar || GlShowBeamRebar;
            }
        }

        public Form GlMainForm
        {
            get
            {
                return F;
            }
        }

        public int GlSelectedStair
        {
            get
            {
                return SelectedJaez;
            }
        }

        /// <summary>
        /// When a stair element is selected (SelectedJaez &gt; 0), the stored element width is
        /// used; otherwise textBox6 is parsed. The result is clamped to at least 0.3, so "0.2"
        /// gives 0.3. Any failure, such as unparseable text, a failed cast of F to MainForm or a
        /// bad index, returns 1.2.
        /// </summary>
        public double GlStairWidth
        {
            get
            {
                try
                {
                    if (SelectedJaez > 0)
                    {
                        return Math.Max(0.3, ((MainForm)F).StairElement[SelectedJaez].Width);
                    }
                    return Math.Max(0.3, Convert.ToDouble(textBox6.Text));
                }
                catch
                {
                    return 1.2;
                }
            }
        }

        /// <summary>
        /// Parses textBox5 and enforces a minimum of 0.1, so "0.05" gives 0.1. Any parse failure
        /// returns 0.2.
        /// </summary>
        public double GlStairThickness
        {
            get
            {
                try
                {
                    return Math.Max(0.1, Convert.ToDouble(textBox5.Text));
                }
                catch
                {
                    return 0.2;
                }
            }
        }

        /// <summary>
        /// The text in textBox2 comes first, clamped to at least 1. If parsing fails, the selected
        /// element's stored StepsNumber is used, again at least 1. If that also fails, or no
        /// element is selected, the result is 1.
        /// </summary>
        public int GlStepsNumber
        {
            get
            {
                try
                {
                    int n = Convert.ToInt32(textBox2.Text);
                    if (n < 1)
                    {
                        n = 1;
                    }
                    return n;
                }
                catch
                {
                    try
                    {
                        if (SelectedJaez > 0)
                        {
                            return Math.Max(1, ((MainForm)F).StairElement[SelectedJaez].StepsNumber);
                        }
                    }
                    catch
                    {
                    }
                    return 1;
                }
            }
        }

        /// <summary>
        /// Looks up the selected element's section index in StairSectionStoreAccess and takes the
        /// smaller of the top and bottom covers divided by 1000. For covers of 30 and 25 this gives
        /// 0.025. A floor of 0.015 turns a cover of 10 into 0.015. A failed or throwing lookup
        /// returns 0.025.
        /// </summary>
        public double GlCoverSide
        {
            get
            {
                try
                {
                    int idx = ((MainForm)F).StairElement[SelectedJaez].Section;
                    MIBEZO.Classes.StructuralStairSection sec;
                    if (MIBEZO.Core.Model.StairSectionStoreAccess.TryGet(idx, out sec) && sec != null)
                    {
                        return Math.Max(0.015, Math.Min(sec.CoverTop, sec.CoverBottom) / 1000.0);
                    }
                }
                catch
                {
                }
                return 0.025;
            }
        }

        public double GlMinZ
        {
            get
            {
                return MinZ;
            }
        }

        public double[] GlSpanLength2d
        {
            get
            {
                return SpanLength2d;
            }
        }

        public int GlLongitudinalBarsNumber
        {
            get
            {
                return LongitudinalBarsNumber;
            }
        }

        public int GlLongitudinalBarType(int i)
        {
            return LongitudinalBarType[i];
        }

        /// <summary>
        /// A positive stored count is returned as is. Otherwise bars of type 2 take the largest
        /// count found in the top span and support arrays, and every other type takes the largest
        /// count in the bottom arrays. Index 0 is skipped in both cases. For example, SpanBarsNUP
        /// {0,4,5} with SupportBarsNUP {0,6} gives 6. If the arrays are null or all zero, the
        /// result is 2.
        /// </summary>
        public int GlLongitudinalBarN(int i)
        {
            int n = LongitudinalBarN[i];
            if (n > 0)
            {
                return n;
            }
            if (LongitudinalBarType[i] == 2)
            {
                int mx = 0;
                if (SpanBarsNUP != null)
                {
                    for (int k = 1; k < SpanBarsNUP.Length; k++) if (SpanBarsNUP[k] > mx) mx = SpanBarsNUP[k];
                }
                if (SupportBarsNUP != null)
                {
                    for (int k = 1; k < SupportBarsNUP.Length; k++) if (SupportBarsNUP[k] > mx) mx = SupportBarsNUP[k];
                }
                return mx > 0 ? mx : 2;
            }
            else
            {
                int mx = 0;
                if (SpanBarsNDN != null)
                {
                    for (int k = 1; k < SpanBarsNDN.Length; k++) if (SpanBarsNDN[k] > mx) mx = SpanBarsNDN[k];
                }
                if (SupportBarsNDN != null)
                {
                    for (int k = 1; k < SupportBarsNDN.Length; k++) if (SupportBarsNDN[k] > mx) mx = SupportBarsNDN[k];
                }
                return mx > 0 ? mx : 2;
            }
        }

        /// <summary>
        /// Stored diameters above 0.05 are divided by 1000 and smaller ones are returned unchanged,
        /// so 16 becomes 0.016 while 0.012 stays 0.012. Values of 1e-6 or less count as unset.
        /// </summary>
        public double GlLongitudinalBarD(int i)
        {
            double d = LongitudinalBarD[i];
            if (d > 1e-6)
            {
                return d > 0.05 ? d / 1000.0 : d;
            }
            // For an unset diameter, type 2 bars take the first span entry, index 1, of
            // SpanBarsDUP, and other types take it from SpanBarsDDN. A missing array, an array too
            // short to have index 1, or a non-positive entry falls back to 12, which is returned
            // as 0.012.
            int mm = LongitudinalBarType[i] == 2
                ? (SpanBarsDUP != null && SpanBarsDUP.Length > 1 ? SpanBarsDUP[1] : 12)
                : (SpanBarsDDN != null && SpanBarsDDN.Length > 1 ? SpanBarsDDN[1] : 12);
            if (mm <= 0)
            {
                mm = 12;
            }
            return mm / 1000.0;
        }

        public int GlLongitudinalBarPoints(int i)
        {
            return LongitudinalBarPoints[i];
        }

        public double GlLongitudinalBarX(int i, int j)
        {
            return LongitudinalBarX[i, j];
        }

        public double GlLongitudinalBarY(int i, int j)
        {
            return LongitudinalBarY[i, j];
        }

        /// <summary>
        /// ShearBarsT is treated as 1-based, so element 0 is excluded from the count. A null array
        /// gives 0 segments.
        /// </summary>
        public int GlShearSegCount
        {
            get
            {
                return ShearBarsT != null ? ShearBarsT.Length - 1 : 0;
            }
        }

        /// <summary>
        /// Returns 0 instead of throwing when the array is null or the index is past its end. The
        /// coordinate and diameter accessors below index their 2D arrays directly, so callers must
        /// keep i and j inside the bounds those arrays were built with.
        /// </summary>
        public int GlShearBarsT(int i)
        {
            return ShearBarsT != null && i < ShearBarsT.Length ? ShearBarsT[i] : 0;
        }

        public int GlShearBarsB(int i)
        {
            return ShearBarsB != null && i < ShearBarsB.Length ? ShearBarsB[i] : 0;
        }

        public double GlShearBarXT(int i, int j)
        {
            return ShearBarXT[i, j];
        }

        public double GlShearBarYT(int i, int j)
        {
            return ShearBarYT[i, j];
        }

        public double GlShearBarDT(int i, int j)
        {
            return ShearBarDT[i, j];
        }

        public double GlShearBarXB(int i, int j)
        {
            return ShearBarXB[i, j];
        }

        public double GlShearBarYB(int i, int j)
        {
            return ShearBarYB[i, j];
        }

        public double GlShearBarDB(int i, int j)
        {
            return ShearBarDB[i, j];
        }

        /// <summary>
        /// Values above 1.0 are divided by 1000 and smaller ones are returned as they are, so 12
        /// gives 0.012 and 0.012 is unchanged. GlDiameterDN applies the same rule to DiameterDN.
        /// </summary>
        public double GlDiameterUP
        {
            get
            {
                return DiameterUP > 1.0 ? DiameterUP / 1000.0 : DiameterUP;
            }
        }

        public double GlDiameterDN
        {
            get
            {
                return DiameterDN > 1.0 ? DiameterDN / 1000.0 : DiameterDN;
            }
        }

        public int GlStepsBarsPerMeter
        {
            get
            {
                return StepsBarsPerMeter;
            }
        }

        /// <summary>
        /// Returns the highest index from 1 upward whose point count is positive, not the number of
        /// such entries. For {0,3,0,2} it returns 3 even though only two bars have points, so
        /// callers iterating 1..n must expect bars with zero points. A null array returns 0.
        /// </summary>
        public int GlStepsBarCount
        {
            get
            {
                if (StepsBarPoints == null)
                {
                    return 0;
                }
                int n = 0;
                for (int k = 1; k < StepsBarPoints.Length; k++)
                {
                    if (StepsBarPoints[k] > 0)
                    {
                        n = k;
                    }
                }
                return n;
            }
        }

        public int GlStepsBarPoints(int k)
        {
            return StepsBarPoints != null && k < StepsBarPoints.Length ? StepsBarPoints[k] : 0;
        }

        public double GlStepsBarX(int k, int j)
        {
            return StepsBarPointX[k, j];
        }

        public double GlStepsBarY(int k, int j)
        {
            return StepsBarPointY[k, j];
        }

        /// <summary>
        /// Uses the per-bar diameter when StepBarD covers index k; otherwise every bar shares
        /// StepsBarsD.
        /// </summary>
        public double GlStepBarD(int k)
        {
            return StepBarD != null && k < StepBarD.Length ? StepBarD[k] : StepsBarsD;
        }

        /// <summary>
        /// Nosing coordinates return 0 when the arrays are null or too short, so a missing nosing
        /// bar sits at the origin instead of throwing.
        /// </summary>
        public double GlStepsBarNosingX(int k)
        {
            return StepsBarPointXSh != null && k < StepsBarPointXSh.Length ? StepsBarPointXSh[k] : 0;
        }

        public double GlStepsBarNosingY(int k)
        {
            return StepsBarPointYSh != null && k < StepsBarPointYSh.Length ? StepsBarPointYSh[k] : 0;
        }

        /// <summary>
        /// Falls back in three steps. A positive per-bar nosing diameter is used first, then the
        /// shared StepsBarsDSh when positive, then the top bar diameter converted by GlDiameterUP.
        /// If even DiameterUP is not positive, the result is 0.012.
        /// </summary>
        public double GlStepsBarNosingD(int k)
        {
            if (StepBarDSh != null && k < StepBarDSh.Length && StepBarDSh[k] > 0)
            {
                return StepBarDSh[k];
            }
            if (StepsBarsDSh > 0)
            {
                return StepsBarsDSh;
            }
            return DiameterUP > 0 ? GlDiameterUP : 0.012;
        }

        /// <summary>
        /// Creates the 3D overlay and its toolbar once; later calls return as soon as _pictureBoxGl
        /// exists. It also returns without doing anything until groupBox1 and pictureBox1 exist,
        /// because the overlay copies pictureBox1's location, size and anchor to cover it exactly.
        /// The overlay starts hidden.
        /// </summary>
        void EnsureGl3dUi()
        {
            if (_pictureBoxGl != null)
            {
                return;
            }
            if (groupBox1 == null || pictureBox1 == null)
            {
                return;
            }
            _pictureBoxGl = new System.Windows.Forms.PictureBox();
            _pictureBoxGl.Name = "pictureBoxGl";
            _pictureBoxGl.BackColor = System.Drawing.Color.FromArgb(199, 199, 204);
            _pictureBoxGl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            _pictureBoxGl.Location = pictureBox1.Location;
            _pictureBoxGl.Size = pictureBox1.Size;
            _pictureBoxGl.Anchor = pictureBox1.Anchor;
            _pictureBoxGl.Visible = false;
            _pictureBoxGl.TabStop = true;
            try
            {
                // Control.SetStyle is protected, so it is called through reflection to mark the
                // picture box Selectable, which lets it take focus. If the call fails, the box
                // still works but may not receive focus.
                typeof(System.Windows.Forms.Control).InvokeMember("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, _pictureBoxGl,
                    new object[] { System.Windows.Forms.ControlStyles.Selectable, true });
            }
            catch
            {
            }
            groupBox1.Controls.Add(_pictureBoxGl);
            _pictureBoxGl.BringToFront();

            // The toolbar items are built only when toolStrip4 exists and the toggle button is not
            // yet made. Without toolStrip4 the overlay exists but has no buttons, and every Gl*
            // menu flag stays false.
            if (toolStrip4 != null && _tsbViewGl3d == null)
            {
                _tsbViewGl3d = new System.Windows.Forms.ToolStripButton();
                _tsbViewGl3d.Name = "tsbViewGl3d";
                _tsbViewGl3d.CheckOnClick = true;
                _tsbViewGl3d.Click += (_, __) => ToggleGl3dView();
                // The new items go just after toolStripButton4, or at the end when that button is
                // not found. The resulting order is report, 3D toggle, orthographic, perspective,
                // side, then the supports dropdown.
                int insertAt = toolStrip4.Items.Count;
                for (int i = 0; i < toolStrip4.Items.Count; i++)
                {
                    if (toolStrip4.Items[i] == toolStripButton4)
                    {
                        insertAt = i + 1;
                        break;
                    }
                }

                _tsbReport = new System.Windows.Forms.ToolStripButton();
                _tsbReport.Name = "tsbStairReport";
                _tsbReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                _tsbReport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                _tsbReport.AutoSize = true;
                _tsbReport.AutoToolTip = false;
                _tsbReport.Click += (_, __) => StairDesignerReport.ShowPreview(this);
                toolStrip4.Items.Insert(insertAt, _tsbReport);
                insertAt++;
                toolStrip4.Items.Insert(insertAt, _tsbViewGl3d);

                _tsbOrtho = MakeViewModeButton("tsbStairOrtho");
                _tsbPersp = MakeViewModeButton("tsbStairPersp");
                _tsbSide = MakeViewModeButton("tsbStairSide");
                _tsbOrtho.Click += (_, __) => SetGlProjection(true);
                _tsbPersp.Click += (_, __) => SetGlProjection(false);
                _tsbSide.Click += (_, __) => ShowStairSide();
                toolStrip4.Items.Insert(insertAt + 1, _tsbOrtho);
                toolStrip4.Items.Insert(insertAt + 2, _tsbPersp);
                toolStrip4.Items.Insert(insertAt + 3, _tsbSide);

                _miColumns = MakeSupportItem("miStairColumns");
                _miBeams = MakeSupportItem("miStairBeams");
                _miColRebar = MakeSupportItem("miStairColRebar");
                _miBeamRebar = MakeSupportItem("miStairBeamRebar");
                // The rebar options start disabled because they only become meaningful once their
                // column or beam option is checked. SupportCheckChanged enables them then.
                _miColRebar.Enabled = false;
                _miBeamRebar.Enabled = false;
                _tsbSupports = new System.Windows.Forms.ToolStripDropDownButton();
                _tsbSupports.Name = "tsbStairSupports";
                _tsbSupports.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
                _tsbSupports.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                _tsbSupports.AutoSize = true;
                _tsbSupports.DropDownItems.Add(_miColumns);
                _tsbSupports.DropDownItems.Add(_miBeams);
                _tsbSupports.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                _tsbSupports.DropDownItems.Add(_miColRebar);
                _tsbSupports.DropDownItems.Add(_miBeamRebar);
                _tsbSupports.DropDown.Closing += SupportMenuClosing;
                toolStrip4.Items.Insert(insertAt + 4, _tsbSupports);
                // The handlers are wired before the texts are applied. The view then defaults to
                // orthographic, and the supports and projection controls are hidden until the 3D
                // workspace is shown.
                WireSupportChecks();
                ApplyGl3dButtonText();
                SetGlProjection(true);
                SetSupportChecksVisible(false);
                SetProjectionButtonsVisible(false);
            }
        }

        /// <summary>
        /// CheckOnClick is off because the checked state of the orthographic and perspective
        /// buttons is set only by SetGlProjection. This keeps exactly one of the two checked.
        /// </summary>
        static System.Windows.Forms.ToolStripButton MakeViewModeButton(string name)
        {
            System.Windows.Forms.ToolStripButton b = new System.Windows.Forms.ToolStripButton();
            b.Name = name;
            b.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            b.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            b.AutoSize = true;
            b.CheckOnClick = false;
            b.AutoToolTip = false;
            return b;
        }

        /// <summary>
        /// CheckOnClick makes each click flip Checked and raise CheckedChanged, which is how
        /// SupportCheckChanged learns about the change.
        /// </summary>
        static System.Windows.Forms.ToolStripMenuItem MakeSupportItem(string name)
        {
            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();
            item.Name = name;
            item.CheckOnClick = true;
            return item;
        }

        /// <summary>
        /// Cancels closing only when the reason is an item click, so several support options can be
        /// toggled in one opening. Clicking elsewhere or pressing Escape still closes the dropdown.
        /// </summary>
        static void SupportMenuClosing(object sender, System.Windows.Forms.ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == System.Windows.Forms.ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// All four menu items share one handler, which tells them apart by sender. It returns
        /// early when EnsureGl3dUi has not created the items.
        /// </summary>
        void WireSupportChecks()
        {
            if (_miColumns == null)
            {
                return;
            }
            _miColumns.CheckedChanged += SupportCheckChanged;
            _miBeams.CheckedChanged += SupportCheckChanged;
            _miColRebar.CheckedChanged += SupportCheckChanged;
            _miBeamRebar.CheckedChanged += SupportCheckChanged;
        }

        void SetSupportChecksVisible(bool visible)
        {
            if (_tsbSupports != null) _tsbSupports.Visible = visible;
        }

        void SetProjectionButtonsVisible(bool visible)
        {
            if (_tsbOrtho != null) _tsbOrtho.Visible = visible;
            if (_tsbPersp != null) _tsbPersp.Visible = visible;
            if (_tsbSide != null) _tsbSide.Visible = visible;
        }

        /// <summary>
        /// Records the projection even when no view exists yet, and sets the two buttons' checked
        /// states to opposite values. The view is re-rendered only while the 3D workspace is
        /// active; otherwise the new setting waits for the next render.
        /// </summary>
        void SetGlProjection(bool orthographic)
        {
            _glOrthographic = orthographic;
            if (_tsbOrtho != null) _tsbOrtho.Checked = orthographic;
            if (_tsbPersp != null) _tsbPersp.Checked = !orthographic;
            if (_glView != null)
            {
                _glView.Orthographic = orthographic;
                if (_gl3dActive)
                {
                    _glView.Render();
                }
            }
        }

        /// <summary>
        /// Does nothing until the 3D view has been created.
        /// </summary>
        void ShowStairSide()
        {
            if (_glView == null)
            {
                return;
            }
            _glView.ShowSideElevation();
        }

        /// <summary>
        /// English texts are the default; TheLanguage 1 switches to Arabic and 2 to Russian, and
        /// any other value keeps English. A single null check on _miColumns covers all four menu
        /// items because EnsureGl3dUi creates them together.
        /// </summary>
        void ApplyGl3dButtonText()
        {
            string gl3d = "3D View";
            string ortho = "Orthographic";
            string persp = "Perspective";
            string side = "Side";
            string supports = "Supports";
            string columns = "Columns";
            string beams = "Beams";
            string colRebar = "Column rebar";
            string beamRebar = "Beam rebar";

            if (Myglobals.TheLanguage == 1)
            {
                gl3d = "عرض ثلاثي الأبعاد";
                ortho = "أورثوغرافي";
                persp = "منظور";
                side = "جانبي";
                supports = "المساند";
                columns = "أعمدة";
                beams = "جوائز";
                colRebar = "تسليح الأعمدة";
                beamRebar = "تسليح الجوائز";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                gl3d = "3D вид";
                ortho = "Орто";
                persp = "Перспектива";
                side = "Сбоку";
                supports = "Опоры";
                columns = "Колонны";
                beams = "Балки";
                colRebar = "Арматура колонн";
                beamRebar = "Арматура балок";
            }

            SetIconButton(_tsbViewGl3d, IconCube(), gl3d);
            SetIconButton(_tsbOrtho, IconOrtho(), ortho);
            SetIconButton(_tsbPersp, IconPerspective(), persp);
            SetIconButton(_tsbSide, IconSide(), side);
            if (_tsbSupports != null)
            {
                _tsbSupports.Image = IconSupports();
                _tsbSupports.Text = supports;
                _tsbSupports.ToolTipText = supports;
                _tsbSupports.AutoToolTip = false;
            }
            if (_miColumns != null)
            {
                _miColumns.Text = columns;
                _miBeams.Text = beams;
                _miColRebar.Text = colRebar;
                _miBeamRebar.Text = beamRebar;
            }
        }

        /// <summary>
        /// Each diagram button keeps its existing Text as its tooltip and only gets a new icon. The
        /// report tip is localized through UiLang.T. _tsbReport is null until EnsureGl3dUi runs,
        /// and SetIconButton skips null buttons, so this call is harmless before then.
        /// </summary>
        void ApplyDiagramButtonIcons()
        {
            SetIconButton(toolStripButton2, IconShape(), toolStripButton2.Text);       // Shape / Dimensions
            SetIconButton(toolStripButton1, IconLoads(), toolStripButton1.Text);       // Loads
            SetIconButton(toolStripButton27, IconMoment(), toolStripButton27.Text);    // Moment
            SetIconButton(toolStripButton31, IconReactions(), toolStripButton31.Text); // Reactions
            SetIconButton(toolStripButton4, IconRebar(), toolStripButton4.Text);       // Reinforcement
            string reportTip = UiLang.T("Calculation report", "تقرير الحساب", "Расчётный отчёт");
            SetIconButton(_tsbReport, MenuIconFactory.Get(MenuIconKind.Report, 20), reportTip);
        }

        /// <summary>
        /// Shows only the image, but keeps Text set and repeats it in ToolTipText. AutoToolTip is
        /// turned off so that the explicit ToolTipText is what appears on hover.
        /// </summary>
        static void SetIconButton(System.Windows.Forms.ToolStripButton button, System.Drawing.Image image, string tip)
        {
            if (button == null)
            {
                return;
            }
            button.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            button.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            button.AutoSize = true;
            button.Image = image;
            button.Text = tip;
            button.ToolTipText = tip;
            button.AutoToolTip = false;
        }

        /// <summary>
        /// Enforces the rules between options. Checking a rebar option also checks its element
        /// option, and unchecking an element option clears its rebar option. Each rebar option is
        /// enabled only while its element is checked. Nested CheckedChanged calls are stopped by
        /// _syncSupportChecks, so only the outer call rebuilds the 3D view, and only if it is
        /// active.
        /// </summary>
        void SupportCheckChanged(object sender, EventArgs e)
        {
            if (_syncSupportChecks || _miColumns == null)
            {
                return;
            }
            _syncSupportChecks = true;
            try
            {
                if (sender == _miColRebar && _miColRebar.Checked)
                {
                    _miColumns.Checked = true;
                }
                if (sender == _miBeamRebar && _miBeamRebar.Checked)
                {
                    _miBeams.Checked = true;
                }
                if (sender == _miColumns && !_miColumns.Checked)
                {
                    _miColRebar.Checked = false;
                }
                if (sender == _miBeams && !_miBeams.Checked)
                {
                    _miBeamRebar.Checked = false;
                }
                _miColRebar.Enabled = _miColumns.Checked;
                _miBeamRebar.Enabled = _miBeams.Checked;
            }
            finally
            {
                // The flag is reset in finally so that an exception inside the rules cannot leave
                // all later menu changes ignored.
                _syncSupportChecks = false;
            }
            if (_gl3dActive)
            {
                EnsureGlViewAndRebuild();
            }
        }

        /// <summary>
        /// EnsureGl3dUi runs first so the overlay and buttons exist before switching. _gl3dActive
        /// then decides which workspace is shown.
        /// </summary>
        void ToggleGl3dView()
        {
            EnsureGl3dUi();
            if (_gl3dActive)
            {
                Show2dWorkspace();
            }
            else
            {
                ShowGl3dWorkspace();
            }
        }

    }
}
