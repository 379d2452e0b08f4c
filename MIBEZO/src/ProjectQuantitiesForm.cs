/*
 * Shows a project's reinforcement and concrete quantities in three tabs and exports the bar
 * schedule. RefreshAll runs on Load, from the Refresh button and on F5. It first calls
 * RebuildSchedule, which replaces _model from ProjectBarScheduleBuilder.Build and refills the
 * schedule grid. It then calls RebuildQuantities, which reads the main form's beam, column and
 * strip elements into shared 1-based bar arrays, merges equal bars, totals length per diameter and
 * steel material, and sums concrete per material. Editing a multiplier cell writes back to the
 * beam element and queues a schedule rebuild. The clipboard copy reads the grid and the XML
 * exports read _model, so both show the last rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Combined quantities: bar schedule, steel totals, and concrete.</summary>
    public sealed class ProjectQuantitiesForm : Form
    {
        private readonly TabControl _tabs;
        private readonly TabPage _tabSchedule;
        private readonly TabPage _tabSteel;
        private readonly TabPage _tabConcrete;
        private readonly DataGridView _schedGrid;
        private readonly TextBox _totalBox;
        private readonly Label _totalLabel;
        private readonly Label _unitLabel;
        /// <summary>
        /// Fixed column positions in the schedule grid. BuildScheduleColumns adds its columns in
        /// exactly this order, so the constants must change together with it. Diameter columns
        /// follow from ColDia0, one for each entry of the model's DiameterColumns, so the diameter
        /// at DiameterColumns[j] sits at column 10 + j.
        /// </summary>
        private const int ColStory = 0;
        private const int ColStoryN = 1;
        private const int ColBeam = 2;
        private const int ColBeamN = 3;
        private const int ColBar = 4;
        private const int ColMaterial = 5;
        private const int ColTotalN = 6;
        private const int ColShape = 7;
        private const int ColLen = 8;
        private const int ColUw = 9;
        private const int ColDia0 = 10;

        /// <summary>
        /// The element and reinforcement filters read by CollectBars, and the Beams and Columns
        /// filters read by the concrete totals. They are created in BuildSteelTab, so they are null
        /// until that has run.
        /// </summary>
        private CheckBox _chkBeams;
        private CheckBox _chkColumns;
        private CheckBox _chkLong;
        private CheckBox _chkStirrups;
        private CheckBox _chkStrips;
        private DataGridView _steelDetailGrid;
        private DataGridView _steelSummaryGrid;
        private DataGridView _concreteGrid;
        private readonly Button _btnRefresh;
        private readonly Button _btnClose;

        /// <summary>
        /// These are parallel 1-based arrays over steel materials only, filled at the start of
        /// RebuildQuantities. Slot k holds the name, mass per volume and material id of the k-th
        /// material whose MType is 0. _steelNumber is the count of filled slots, and slot 0 is
        /// unused.
        /// </summary>
        private string[] _steelName;
        private double[] _steelW;
        private int[] _steelId;
        private int _steelNumber;
        /// <summary>
        /// These are per-diameter tables from AggregateByDiameter. _di[i] is a bar diameter in mm
        /// for i from 1 to 16. _ariaI[i] is that bar's cross-section area in m². _lengthI[i, k] is
        /// the summed bar length in m of that diameter in steel slot k.
        /// </summary>
        private int[] _di;
        private double[] _ariaI;
        private double[,] _lengthI;
        /// <summary>
        /// CollectBars builds the bar list as parallel arrays indexed 1 to _barNumber: point count,
        /// total length, diameter, segment lengths, piece count, type (1 longitudinal, 2 stirrup)
        /// and material id. Bars found equal share one index and add their piece counts.
        /// </summary>
        private int _barNumber;
        private int[] _barPointNumbers;
        private double[] _barLength;
        private int[] _barD;
        private double[,] _partLength;
        private int[] _barNumberNumber;
        private int[] _barType;
        private int[] _barMaterial;
        /// <summary>
        /// Starts as an empty model. Handlers, painting and exports that run before the first
        /// RebuildSchedule therefore see zero rows rather than null.
        /// </summary>
        private ProjectBarScheduleModel _model = new ProjectBarScheduleModel();

        /// <summary>
        /// Builds the menu, the bottom bar and the three tabs in the constructor. Filling them with
        /// data waits for the Load event, where initialTab is selected and RefreshAll runs.
        /// </summary>
        public ProjectQuantitiesForm(ProjectQuantitiesInitialTab initialTab = ProjectQuantitiesInitialTab.Schedule)
        {
            Text = "Project Quantities";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(1140, 680);
            MinimumSize = new Size(860, 520);
            RightToLeft = RightToLeft.No;
            RightToLeftLayout = false;
            // Lets the form's KeyDown handler see Escape and F5 before the focused grid or check
            // box consumes them.
            KeyPreview = true;

            var menu = new MenuStrip { RightToLeft = RightToLeft.No };
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.AddRange(new ToolStripItem[]
            {
                new ToolStripMenuItem("Export table to XML…", null, (s, e) => ExportTableXml()),
                new ToolStripMenuItem("Copy schedule to clipboard", null, (s, e) => CopyHtmlToClipboard()),
                new ToolStripMenuItem("Export bar data to XML…", null, (s, e) => ExportBarsXml()),
                new ToolStripMenuItem("Export selected beams to AutoCAD…", null, (s, e) => ExportAllToAutocad()),
                new ToolStripMenuItem("Export selected beams to DXF…", null, (s, e) => ExportSelectedToDxf()),
                new ToolStripMenuItem(
                    Myglobals.TheLanguage == 1 ? "إضافة المحدد إلى لوحة الرسم…" : Myglobals.TheLanguage == 2 ? "Добавить выбранные на лист…" : "Add selected to drawing sheet…",
                    null,
                    (s, e) => AddSelectedToDrawingSheets())
            });
            menu.Items.Add(file);
            MainMenuStrip = menu;
            Controls.Add(menu);

            // The bottom bar's controls get only sizes here. Their positions come from
            // LayoutBottom, which runs on every resize of the panel.
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 48, Padding = new Padding(8) };
            _btnClose = new Button { Text = "Close", Width = 100, Height = 28 };
            _btnClose.Click += (s, e) => Close();
            _btnRefresh = new Button { Text = "Refresh", Width = 100, Height = 28 };
            _btnRefresh.Click += (s, e) => RefreshAll();
            _totalLabel = new Label { Text = "Total weight:", AutoSize = true, Top = 12 };
            _totalBox = new TextBox
            {
                ReadOnly = true,
                Width = 100,
                Height = 24,
                Top = 8,
                TextAlign = HorizontalAlignment.Left
            };
            _unitLabel = new Label { Text = "ton", AutoSize = true, Top = 12 };
            bottom.Controls.Add(_btnClose);
            bottom.Controls.Add(_btnRefresh);
            bottom.Controls.Add(_unitLabel);
            bottom.Controls.Add(_totalBox);
            bottom.Controls.Add(_totalLabel);
            // The bottom bar is re-laid out on each resize, so the total box stays anchored to the
            // right edge as the form width changes.
            bottom.Resize += (s, e) => LayoutBottom(bottom);

            _tabs = new TabControl { Dock = DockStyle.Fill, RightToLeft = RightToLeft.No };
            _tabSchedule = new TabPage("Bar schedule");
            _tabSteel = new TabPage("Steel quantities");
            _tabConcrete = new TabPage("Concrete");
            _tabs.TabPages.AddRange(new[] { _tabSchedule, _tabSteel, _tabConcrete });

            // The schedule grid is created once and kept for the form's lifetime. Only its columns
            // and rows are replaced on each rebuild.
            _schedGrid = CreateScheduleGrid();
            _tabSchedule.Controls.Add(_schedGrid);
            BuildSteelTab();
            BuildConcreteTab();

            Controls.Add(_tabs);
            Controls.Add(bottom);
            Controls.Add(menu);

            // ApplyLanguage runs after BuildSteelTab because it also sets the texts of the check
            // boxes created there.
            ApplyLanguage();
            Load += (s, e) =>
            {
                // The tab is selected before RefreshAll, so the requested page is visible while
                // the tables fill.
                SelectTab(initialTab);
                RefreshAll();
            };
            KeyDown += (s, e) =>
            {
                // Escape closes the form and F5 runs the same refresh as the Refresh button. Both
                // handlers mark the key as handled so the grid does not also act on it.
                if (e.KeyCode == Keys.Escape) { Close(); e.Handled = true; }
                if (e.KeyCode == Keys.F5) { RefreshAll(); e.Handled = true; }
            };
        }

        /// <summary>
        /// Reuses the first open, undisposed quantities form it finds. That form is switched to the
        /// requested tab, restored if minimized and brought forward. A new form is created only
        /// when none is open.
        /// </summary>
        public static void ShowOrFocus(IWin32Window owner, ProjectQuantitiesInitialTab tab)
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f is ProjectQuantitiesForm existing && !existing.IsDisposed)
                {
                    existing.SelectTab(tab);
                    if (existing.WindowState == FormWindowState.Minimized)
                        existing.WindowState = FormWindowState.Normal;
                    existing.BringToFront();
                    existing.Activate();
                    return;
                }
            }

            var form = new ProjectQuantitiesForm(tab);
            // When the owner is a Form, the new window is shown as owned by it. Otherwise it is
            // shown without an owner.
            if (owner is Form of)
                form.Show(of);
            else
                form.Show();
        }

        /// <summary>
        /// Takes the enum's integer value as the tab index, counting the tabs in the order they
        /// were added: schedule, steel, concrete. Any value outside 0 to TabCount-1 falls back to
        /// the first tab instead of throwing.
        /// </summary>
        public void SelectTab(ProjectQuantitiesInitialTab tab)
        {
            int idx = (int)tab;
            if (idx < 0 || idx >= _tabs.TabCount) idx = 0;
            _tabs.SelectedIndex = idx;
        }

        /// <summary>
        /// Puts Close and Refresh on the left and lines up the unit label, total box and total
        /// label leftwards from the right edge, each 8 px apart. For example, with a client width
        /// of 1000 and a unit label 30 wide, the unit label's Left is 954 and the box's Left is
        /// 846. The label then sits its own width plus 8 further left.
        /// </summary>
        private void LayoutBottom(Panel bottom)
        {
            _btnClose.Left = 12;
            _btnClose.Top = (bottom.Height - _btnClose.Height) / 2;
            _btnRefresh.Left = _btnClose.Right + 8;
            _btnRefresh.Top = _btnClose.Top;
            _unitLabel.Left = bottom.ClientSize.Width - _unitLabel.Width - 16;
            _totalBox.Left = _unitLabel.Left - _totalBox.Width - 8;
            _totalLabel.Left = _totalBox.Left - _totalLabel.Width - 8;
            _totalLabel.Top = _unitLabel.Top = _btnClose.Top + 4;
            _totalBox.Top = _btnClose.Top + 2;
        }

        /// <summary>
        /// Sets the English texts first and then overwrites them for language 1 (Arabic) or 2
        /// (Russian). Any other language value keeps English.
        /// </summary>
        private void ApplyLanguage()
        {
            Text = "Project Quantities";
            _tabSchedule.Text = "Bar schedule";
            _tabSteel.Text = "Steel quantities";
            _tabConcrete.Text = "Concrete";
            _btnClose.Text = "Close";
            _btnRefresh.Text = "Refresh";
            _totalLabel.Text = "Total weight:";
            _unitLabel.Text = "ton";
            // The check boxes exist only after BuildSteelTab has run. This test guards the English
            // assignments when ApplyLanguage is called earlier.
            if (_chkBeams != null)
            {
                _chkBeams.Text = "Beams";
                _chkColumns.Text = "Columns";
                _chkLong.Text = "Longitudinal";
                _chkStirrups.Text = "Stirrups";
                _chkStrips.Text = "Strips";
            }
            if (Myglobals.TheLanguage == 1)
            {
                Text = "كميات المشروع";
                _tabSchedule.Text = "جدول الثني";
                _tabSteel.Text = "كميات التسليح";
                _tabConcrete.Text = "الخرسانة";
                _btnClose.Text = "إغلاق";
                _btnRefresh.Text = "تحديث";
                _totalLabel.Text = "الوزن الإجمالي:";
                _unitLabel.Text = "طن";
                _chkBeams.Text = "جوائز";
                _chkColumns.Text = "أعمدة";
                _chkLong.Text = "طولي";
                _chkStirrups.Text = "كانات";
                _chkStrips.Text = "شرائط";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Количества проекта";
                _tabSchedule.Text = "Ведомость гибки";
                _tabSteel.Text = "Арматура";
                _tabConcrete.Text = "Бетон";
                _btnClose.Text = "Закрыть";
                _btnRefresh.Text = "Обновить";
                _totalLabel.Text = "Общий вес:";
                _unitLabel.Text = "т";
                _chkBeams.Text = "Балки";
                _chkColumns.Text = "Колонны";
                _chkLong.Text = "Продольная";
                _chkStirrups.Text = "Хомуты";
                _chkStrips.Text = "Полосы";
            }
        }

        /// <summary>
        /// The schedule is rebuilt first. RebuildSchedule sets the bottom total box, and
        /// RebuildQuantities refills the steel and concrete grids.
        /// </summary>
        private void RefreshAll()
        {
            RebuildSchedule();
            RebuildQuantities();
        }

        /// <summary>
        /// The grid as a whole is editable, but BuildScheduleColumns marks every column read-only
        /// except the two multiplier columns. EditOnEnter opens those cells for typing as soon as
        /// they are selected.
        /// </summary>
        private DataGridView CreateScheduleGrid()
        {
            var g = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = false,
                RowHeadersVisible = true,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
                BackgroundColor = Color.White,
                EnableHeadersVisualStyles = false,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText,
                RightToLeft = RightToLeft.No,
                EditMode = DataGridViewEditMode.EditOnEnter
            };
            g.RowHeadersWidth = 40;
            g.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            g.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            g.DefaultCellStyle.Padding = new Padding(4, 0, 2, 0);
            g.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            g.RowTemplate.Height = 24;
            // Suppresses the grid's DataError exception, so a value that fails to convert or
            // format in a cell does not raise an error dialog.
            g.DataError += (s, e) => { e.ThrowException = false; };
            g.CellPainting += SchedGrid_CellPainting;
            g.CellEndEdit += SchedGrid_CellEndEdit;
            var menu = new ContextMenuStrip { RightToLeft = RightToLeft.No };
            // The context menu copies the whole schedule, not just the selected cells. It uses the
            // same licensed path as the File menu.
            menu.Items.Add("Copy to clipboard", null, (s, e) => CopyHtmlToClipboard());
            g.ContextMenuStrip = menu;
            return g;
        }

        /// <summary>
        /// Replaces the whole model, so every row index held from before this call no longer refers
        /// to the same row.
        /// </summary>
        private void RebuildSchedule()
        {
            _model = ProjectBarScheduleBuilder.Build();
            // Columns are rebuilt before rows, because the number of diameter columns depends on
            // the new model.
            BuildScheduleColumns();
            FillScheduleRows();
            // Shows the model's grand total in tonnes, with up to four decimals in the current
            // culture.
            _totalBox.Text = _model.GrandTotalTon.ToString("0.####");
        }

        /// <summary>
        /// Clears and re-adds every column. The headers therefore follow the language active at the
        /// time of the rebuild, and the diameter columns match the current model.
        /// </summary>
        private void BuildScheduleColumns()
        {
            _schedGrid.Columns.Clear();
            string story = Myglobals.TheLanguage == 1 ? "طابق" : (Myglobals.TheLanguage == 2 ? "Этаж" : "Story");
            string storyN = Myglobals.TheLanguage == 1 ? "×طابق" : (Myglobals.TheLanguage == 2 ? "×эт." : "×Stories");
            string beam = Myglobals.TheLanguage == 1 ? "جائز" : (Myglobals.TheLanguage == 2 ? "Балка" : "Beam");
            string beamN = Myglobals.TheLanguage == 1 ? "×جائز" : (Myglobals.TheLanguage == 2 ? "×бал." : "×Beams");

            _schedGrid.Columns.Add(TextCol("story", story, 90));
            _schedGrid.Columns.Add(TextCol("storyN", storyN, 55));
            _schedGrid.Columns.Add(TextCol("beam", beam, 70));
            _schedGrid.Columns.Add(TextCol("beamN", beamN, 55));
            _schedGrid.Columns.Add(TextCol("bar", "Bar", 90));
            _schedGrid.Columns.Add(TextCol("mat", "Material", 100));
            _schedGrid.Columns.Add(TextCol("totN", "Total qty", 70));
            _schedGrid.Columns.Add(TextCol("shape", "Shape", 180));
            _schedGrid.Columns.Add(TextCol("len", "Length (m)", 70));
            _schedGrid.Columns.Add(TextCol("uw", "Unit wt", 80));
            // Adds one column per diameter present in the model. Each is named "d" plus the
            // diameter and headed by the plain number.
            for (int i = 0; i < _model.DiameterColumns.Count; i++)
            {
                int d = _model.DiameterColumns[i];
                _schedGrid.Columns.Add(TextCol("d" + d, d.ToString(), 70));
            }

            for (int i = 0; i < _schedGrid.Columns.Count; i++)
            {
                _schedGrid.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                _schedGrid.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                // Only the story and beam multiplier columns stay editable. Every other cell shows
                // computed data that the next rebuild would overwrite anyway.
                _schedGrid.Columns[i].ReadOnly = (i != ColStoryN && i != ColBeamN);
            }
            if (_schedGrid.Columns.Count > ColShape)
                _schedGrid.Columns[ColShape].DefaultCellStyle.Padding = new Padding(2);
            // The pale yellow background marks the two editable multiplier columns.
            if (_schedGrid.Columns.Count > ColStoryN)
            {
                _schedGrid.Columns[ColStoryN].DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 230);
                _schedGrid.Columns[ColBeamN].DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 230);
            }
        }

        /// <summary>
        /// Handles an edited story or beam multiplier. It stores the value on the model row, copies
        /// it to the beam element and then rebuilds the schedule so that totals reflect it.
        /// </summary>
        private void SchedGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Grid row indices equal model row indices, because FillScheduleRows adds one grid row
            // per model row in order. Edits outside the model's range are ignored.
            if (e.RowIndex < 0 || _model == null || e.RowIndex >= _model.Rows.Count) return;
            if (e.ColumnIndex != ColStoryN && e.ColumnIndex != ColBeamN) return;

            var row = _model.Rows[e.RowIndex];
            // Only bar rows carry multipliers. An edit on a total row is dropped, and the rebuild
            // resets the cell.
            if (row == null || row.Kind != ProjectBarScheduleRowKind.Bar) return;

            object v = _schedGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            int n;
            // Any text that is not an integer, as well as zero or a negative number, becomes 1.
            // For example, "abc", "0" and "-3" all store 1, while "4" stores 4.
            if (!(v != null && int.TryParse(Convert.ToString(v), out n)) || n < 1) n = 1;
            if (e.ColumnIndex == ColStoryN)
                row.SimilarStories = n;
            else
                row.SimilarBeams = n;

            ApplyMultiplierToJaez(row);
            // The rebuild, which replaces every row and column, is queued to run after the edit event.
            // Code added after this line must not rely on e.RowIndex or the old cells.
            BeginInvoke(RebuildSchedule);
            // Marks the open project as changed, since the multiplier now lives on the beam
            // element.
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Copies the row's two multipliers onto the beam element the row came from. Each value
        /// passes through BeamStirrupFabrication.ClampMultiplier first.
        /// </summary>
        private static void ApplyMultiplierToJaez(ProjectBarScheduleRow row)
        {
            // Rows with a JaezIndex below 1 have no beam element to update.
            if (row == null || row.JaezIndex < 1) return;
            Form form = MainForm.TryGetMainForm();
            var mf = form as MainForm;
            if (mf == null) return;
            // Guards the 1-based beam array: the index must not exceed Jaez.Number, and the slot
            // must hold an element.
            if (row.JaezIndex > Jaez.Number || mf.JaezElement[row.JaezIndex] == null) return;
            mf.JaezElement[row.JaezIndex].SimilarStories = BeamStirrupFabrication.ClampMultiplier(row.SimilarStories);
            mf.JaezElement[row.JaezIndex].SimilarBeams = BeamStirrupFabrication.ClampMultiplier(row.SimilarBeams);
        }

        /// <summary>
        /// Draws the shape column of bar rows with ProjectBarScheduleShapeCell instead of text. All
        /// other cells and total rows use the grid's normal painting.
        /// </summary>
        private void SchedGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != ColShape) return;
            if (_model == null || e.RowIndex >= _model.Rows.Count) return;
            ProjectBarScheduleRow row = _model.Rows[e.RowIndex];
            if (row.Kind != ProjectBarScheduleRowKind.Bar) return;
            // Setting Handled stops the default painting, which would draw the text value over the
            // picture. The text stays in the cell's Value for the clipboard copy.
            e.Handled = true;
            e.PaintBackground(e.CellBounds, true);
            // The drawing area is shrunk by 2 px on each side, so the picture does not touch the
            // cell border painted afterwards.
            Rectangle inner = Rectangle.Inflate(e.CellBounds, -2, -2);
            ProjectBarScheduleShapeCell.Paint(e.Graphics, inner, row);
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);
        }

        /// <summary>
        /// Builds a plain text column that cannot be sorted. Sorting would reorder grid rows away
        /// from _model.Rows, which the edit and paint handlers index by row number.
        /// </summary>
        private static DataGridViewTextBoxColumn TextCol(string name, string header, int width)
        {
            return new DataGridViewTextBoxColumn
            {
                Name = name,
                HeaderText = header,
                Width = width,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
        }

        /// <summary>
        /// Adds one grid row per model row, in model order. Each row's Tag holds its model index,
        /// and row headers are numbered from 1.
        /// </summary>
        private void FillScheduleRows()
        {
            _schedGrid.Rows.Clear();
            for (int i = 0; i < _model.Rows.Count; i++)
            {
                ProjectBarScheduleRow r = _model.Rows[i];
                int ix = _schedGrid.Rows.Add();
                var gr = _schedGrid.Rows[ix];
                // Bar rows are 72 px tall to leave room for the painted shape. Total rows keep the
                // standard 24 px.
                gr.Height = r.Kind == ProjectBarScheduleRowKind.Bar ? 72 : 24;
                gr.Tag = i;

                if (r.Kind == ProjectBarScheduleRowKind.Bar)
                {
                    gr.Cells[ColStory].Value = r.StoryName;
                    gr.Cells[ColStoryN].Value = r.SimilarStories;
                    gr.Cells[ColBeam].Value = r.BeamName;
                    gr.Cells[ColBeamN].Value = r.SimilarBeams;
                    gr.Cells[ColBar].Value = r.BarLabel;
                    gr.Cells[ColMaterial].Value = r.MaterialName ?? "";
                    gr.Cells[ColTotalN].Value = r.TotalCount;
                    gr.Cells[ColShape].Value = ProjectBarScheduleBuilder.FormatSegmentDims(r);
                    gr.Cells[ColLen].Value = r.LengthM.ToString("0.###");
                    gr.Cells[ColUw].Value = r.UnitWeightTonPerM.ToString("0.######");
                }
                else
                {
                    // Total rows start with all cells empty. Only the story (for story totals),
                    // the label and the diameter weights are then filled.
                    for (int c = 0; c < _schedGrid.ColumnCount; c++)
                        gr.Cells[c].Value = null;
                    gr.Cells[ColStory].Value = r.Kind == ProjectBarScheduleRowKind.StoryTotal ? r.StoryName : "";
                    gr.Cells[ColBar].Value = r.BarLabel;
                    // Story totals are green and other totals blue. BuildHtmlTable picks the HTML
                    // row colour by the red component of these two colours, 180 and 160.
                    if (r.Kind == ProjectBarScheduleRowKind.StoryTotal)
                        gr.DefaultCellStyle.BackColor = Color.FromArgb(180, 230, 180);
                    else
                        gr.DefaultCellStyle.BackColor = Color.FromArgb(160, 190, 240);
                    // A new bold font is created for each total row. It is based on the grid's
                    // current font.
                    gr.DefaultCellStyle.Font = new Font(_schedGrid.Font, FontStyle.Bold);
                }

                // For each diameter column, the row's weight in tonnes comes from the builder. A
                // weight of 1e-12 or less leaves a bar row's cell blank, while a total row shows
                // "0".
                for (int j = 0; j < _model.DiameterColumns.Count; j++)
                {
                    int d = _model.DiameterColumns[j];
                    double w = ProjectBarScheduleBuilder.WeightForDiameter(r, d, _model.DiameterColumns);
                    if (w > 1e-12)
                        gr.Cells[ColDia0 + j].Value = w.ToString("0.####");
                    else if (r.Kind != ProjectBarScheduleRowKind.Bar)
                        gr.Cells[ColDia0 + j].Value = "0";
                }

                gr.HeaderCell.Value = (i + 1).ToString();
            }
        }

        /// <summary>
        /// Lays out the steel tab: a top panel with the element and reinforcement check boxes, and
        /// below it a vertical split with the bar detail grid on the left and the per-diameter
        /// summary on the right.
        /// </summary>
        private void BuildSteelTab()
        {
            var top = new Panel { Dock = DockStyle.Top, Height = 72 };
            var group = new GroupBox { Text = "Elements", Left = 8, Top = 4, Width = 220, Height = 60 };
            // Beams and Columns start checked and Strips unchecked. Strips are therefore left out
            // of the steel totals until the user enables them and refreshes.
            _chkBeams = new CheckBox { Text = "Beams", Checked = true, Left = ColDia0, Top = 22, AutoSize = true };
            _chkColumns = new CheckBox { Text = "Columns", Checked = true, Left = 90, Top = 22, AutoSize = true };
            _chkStrips = new CheckBox { Text = "Strips", Checked = false, Left = 170, Top = 22, AutoSize = true };
            group.Width = 260;
            group.Controls.AddRange(new Control[] { _chkBeams, _chkColumns, _chkStrips });

            var group2 = new GroupBox { Text = "Reinforcement", Left = 280, Top = 4, Width = 220, Height = 60 };
            _chkLong = new CheckBox { Text = "Longitudinal", Checked = true, Left = ColDia0, Top = 22, AutoSize = true };
            _chkStirrups = new CheckBox { Text = "Stirrups", Checked = true, Left = 110, Top = 22, AutoSize = true };
            group2.Controls.AddRange(new Control[] { _chkLong, _chkStirrups });

            top.Controls.Add(group);
            top.Controls.Add(group2);

            // SplitterDistance 520 gives the detail grid the left part and the summary the rest.
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,
                SplitterDistance = 520
            };

            _steelDetailGrid = CreateQtyGrid();
            // The detail grid has seven unnamed columns. SetSteelDetailHeaders gives them headers,
            // and rows are added to them by position.
            _steelDetailGrid.ColumnCount = 7;
            SetSteelDetailHeaders();

            _steelSummaryGrid = CreateQtyGrid();
            SetupSteelSummaryColumns();

            split.Panel1.Controls.Add(_steelDetailGrid);
            split.Panel2.Controls.Add(_steelSummaryGrid);

            _tabSteel.Controls.Add(split);
            _tabSteel.Controls.Add(top);
        }

        /// <summary>
        /// The concrete tab holds one grid and a note. The note says that the Beams and Columns
        /// check boxes on the steel tab also filter the frame concrete.
        /// </summary>
        private void BuildConcreteTab()
        {
            var note = new Label
            {
                Dock = DockStyle.Top,
                Height = 28,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 0, 0, 0),
                Text = "Uses Beams / Columns filters from the Steel tab."
            };
            if (Myglobals.TheLanguage == 1) note.Text = "يستخدم فلاتر الجوائز/الأعمدة من تبويب التسليح.";
            else if (Myglobals.TheLanguage == 2) note.Text = "Использует фильтры Балок/Колонн со вкладки арматуры.";

            _concreteGrid = CreateQtyGrid();
            SetupConcreteColumns();
            _tabConcrete.Controls.Add(_concreteGrid);
            _tabConcrete.Controls.Add(note);
        }

        /// <summary>
        /// Both quantity grids are read-only, select whole rows and stretch their columns to fill
        /// the width.
        /// </summary>
        private static DataGridView CreateQtyGrid()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                RowHeadersVisible = true,
                RowHeadersWidth = 40,
                BackgroundColor = Color.White,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        /// <summary>
        /// Sets the seven detail headers in the current language. The order is id, diameter, count,
        /// length, material, type and weight in kg, which matches the order of the values in
        /// RebuildQuantities.
        /// </summary>
        private void SetSteelDetailHeaders()
        {
            string nl = Environment.NewLine;
            // Makes sure seven columns exist before they are addressed by index.
            if (_steelDetailGrid.ColumnCount < 7)
                _steelDetailGrid.ColumnCount = 7;
            if (Myglobals.TheLanguage == 1)
            {
                _steelDetailGrid.Columns[0].HeaderText = "المعرّف";
                _steelDetailGrid.Columns[1].HeaderText = "القطر" + nl + "mm";
                _steelDetailGrid.Columns[2].HeaderText = "العدد";
                _steelDetailGrid.Columns[3].HeaderText = "الطول" + nl + "m";
                _steelDetailGrid.Columns[4].HeaderText = "المادة";
                _steelDetailGrid.Columns[5].HeaderText = "النوع";
                _steelDetailGrid.Columns[6].HeaderText = "الوزن" + nl + "kg";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                _steelDetailGrid.Columns[0].HeaderText = "ID";
                _steelDetailGrid.Columns[1].HeaderText = "Диаметр" + nl + "mm";
                _steelDetailGrid.Columns[2].HeaderText = "Число";
                _steelDetailGrid.Columns[3].HeaderText = "Длина" + nl + "m";
                _steelDetailGrid.Columns[4].HeaderText = "Материал";
                _steelDetailGrid.Columns[5].HeaderText = "Тип";
                _steelDetailGrid.Columns[6].HeaderText = "Вес" + nl + "kg";
            }
            else
            {
                _steelDetailGrid.Columns[0].HeaderText = "ID";
                _steelDetailGrid.Columns[1].HeaderText = "Diameter" + nl + "mm";
                _steelDetailGrid.Columns[2].HeaderText = "Number";
                _steelDetailGrid.Columns[3].HeaderText = "Length" + nl + "m";
                _steelDetailGrid.Columns[4].HeaderText = "Material";
                _steelDetailGrid.Columns[5].HeaderText = "Type";
                _steelDetailGrid.Columns[6].HeaderText = "Weight" + nl + "kg";
            }
        }

        /// <summary>
        /// Recreates the four summary columns on each call, so their headers follow the current
        /// language.
        /// </summary>
        private void SetupSteelSummaryColumns()
        {
            _steelSummaryGrid.Columns.Clear();
            string nl = Environment.NewLine;
            string mat = Myglobals.TheLanguage == 1 ? "المادة" : (Myglobals.TheLanguage == 2 ? "Материал" : "Material");
            string dia = Myglobals.TheLanguage == 1 ? "القطر" + nl + "mm" : (Myglobals.TheLanguage == 2 ? "Диаметр" + nl + "mm" : "Diameter" + nl + "mm");
            string len = Myglobals.TheLanguage == 1 ? "الطول" + nl + "m" : (Myglobals.TheLanguage == 2 ? "Длина" + nl + "m" : "Length" + nl + "m");
            string wt = Myglobals.TheLanguage == 1 ? "الوزن" + nl + "kg" : (Myglobals.TheLanguage == 2 ? "Вес" + nl + "kg" : "Weight" + nl + "kg");
            _steelSummaryGrid.Columns.Add("mat", mat);
            _steelSummaryGrid.Columns.Add("dia", dia);
            _steelSummaryGrid.Columns.Add("len", len);
            _steelSummaryGrid.Columns.Add("wt", wt);
        }

        /// <summary>
        /// Recreates the concrete columns: material, volume in m³ and weight in kN.
        /// </summary>
        private void SetupConcreteColumns()
        {
            _concreteGrid.Columns.Clear();
            string nl = Environment.NewLine;
            string mat = Myglobals.TheLanguage == 1 ? "المادة" : (Myglobals.TheLanguage == 2 ? "Материал" : "Material");
            string vol = Myglobals.TheLanguage == 1 ? "الحجم" + nl + "m³" : (Myglobals.TheLanguage == 2 ? "Объём" + nl + "m³" : "Volume" + nl + "m³");
            string wt = Myglobals.TheLanguage == 1 ? "الوزن" + nl + "kN" : (Myglobals.TheLanguage == 2 ? "Вес" + nl + "kN" : "Weight" + nl + "kN");
            _concreteGrid.Columns.Add("mat", mat);
            _concreteGrid.Columns.Add("vol", vol);
            _concreteGrid.Columns.Add("wt", wt);
        }

        /// <summary>
        /// Recomputes the steel detail, steel summary and concrete grids from the main form's
        /// elements. Each call starts from fresh arrays, so results never add onto a previous
        /// refresh.
        /// </summary>
        private void RebuildQuantities()
        {
            Form owner = MainForm.TryGetMainForm();
            // Without a main form, nothing is recomputed, and the three grids keep their previous
            // rows.
            if (owner == null) return;
            MainForm mf = (MainForm)owner;

            // Collects the steel materials into 1-based slots, in material order. For example, if
            // materials 2 and 5 are the only ones with MType 0, then _steelId becomes [_, 2, 5]
            // and _steelNumber becomes 2.
            int curNum = 0;
            _steelName = new string[Material.Number + 1];
            _steelW = new double[Material.Number + 1];
            _steelId = new int[Material.Number + 1];
            _steelNumber = 0;
            for (int i = 1; i <= Material.Number; i++)
            {
                StructuralMaterial emat = MaterialStoreAccess.EnsureMaterial(i);
                // EnsureMaterial is used for the type test. Only materials whose MType is 0 get a
                // steel slot.
                if (emat.MType != 0) continue;
                curNum++;
                _steelName[curNum] = (MaterialStoreAccess.TryGetMaterial(i, out StructuralMaterial mat) && mat != null) ? mat.Name : "";
                _steelW[curNum] = (MaterialStoreAccess.TryGetMaterial(i, out StructuralMaterial massMat) && massMat != null) ? massMat.MassPerVolume : 0.0;
                _steelId[curNum] = i;
            }
            _steelNumber = curNum;

            _steelDetailGrid.Rows.Clear();
            _steelSummaryGrid.Rows.Clear();
            _concreteGrid.Rows.Clear();

            // Headers are reset on each refresh so that they follow the current language.
            SetSteelDetailHeaders();
            SetupSteelSummaryColumns();
            SetupConcreteColumns();

            // The order matters. CollectBars fills the bar arrays, and AggregateByDiameter then
            // reads them together with the steel slots filled above.
            CollectBars(mf);
            AggregateByDiameter();

            for (int i = 1; i <= _barNumber; i++)
            {
                // Finds the name and density for the bar's material, falling back as
                // ResolveSteelDisplay describes when it has no steel slot.
                ResolveSteelDisplay(_barMaterial[i], out string name, out double Density);
                // Computes the bar's cross-section area in m² from the diameter in mm. For
                // example, d = 16 gives π·256/4/10⁶ ≈ 2.0106e-4 m².
                double ba = Math.PI * _barD[i] * _barD[i] / 4.0 / 1000000.0;
                // Weight = length × piece count × density × area. For example, ten 6 m bars of 16
                // mm at a density of 7850 give 60 × 7850 × 2.0106e-4 ≈ 94.7, in the kg that the
                // header names.
                double wt = _barLength[i] * _barNumberNumber[i] * Density * ba;
                if (_barType[i] == 1)
                {
                    _steelDetailGrid.Rows.Add(
                        i, _barD[i], _barNumberNumber[i],
                        Math.Round(_barLength[i], 3).ToString(),
                        name, "Longitudinal", Math.Round(wt, 3));
                }
                else if (_barType[i] == 2)
                {
                    string lenDisplay = Math.Round(_barLength[i], 3).ToString();
                    // Stirrups also show their first two segment lengths, for example "1.7 (0.3 X
                    // 0.5)", when either of them is positive.
                    if (_partLength[i, 1] > 0 || _partLength[i, 2] > 0)
                        lenDisplay += " (" + Math.Round(_partLength[i, 1], 3) + " X " + Math.Round(_partLength[i, 2], 3) + ")";
                    _steelDetailGrid.Rows.Add(
                        i, _barD[i], _barNumberNumber[i],
                        lenDisplay,
                        name, "Stirrup", Math.Round(wt, 3));
                }
            }

            // For each steel material, adds one summary row per diameter that has length. Each
            // row's weight is length × density × area. A subtotal row with only the weight follows
            // any material whose total is positive.
            for (int k = 1; k <= _steelNumber; k++)
            {
                double wt = 0;
                for (int i = 1; i <= 16; i++)
                {
                    // Diameters with no length in this material add no row.
                    if (_lengthI[i, k] <= 0.0) continue;
                    double v = _lengthI[i, k] * _steelW[k] * _ariaI[i];
                    wt += v;
                    _steelSummaryGrid.Rows.Add(
                        _steelName[k], _di[i], Math.Round(_lengthI[i, k], 3), Math.Round(v, 3));
                }
                if (wt > 0)
                    _steelSummaryGrid.Rows.Add("", "", "", Math.Round(wt, 3));
            }

            // Holds concrete volume and weight, indexed by material id. Index 0 collects frames
            // whose section could not be found, and the output loop from 1 never shows it.
            double[] concreteTotal = new double[Material.Number + 1];
            double[] concreteW = new double[Material.Number + 1];
            // Beam concrete sums section area × frame length over every frame of every span of
            // each beam element.
            if (_chkBeams.Checked)
            {
                for (int i = 1; i <= Jaez.Number; i++)
                {
                    if (mf.JaezElement[i] == null) continue;
                    int n = mf.JaezElement[i].SpanNumber;
                    for (int j = 1; j <= n; j++)
                    {
                        for (int k = 1; k <= mf.JaezElement[i].SpanBeamsNumber[j]; k++)
                        {
                            int c = mf.JaezElement[i].SpanBeams[j, k];
                            int sid = StructuralModelAnalysisBridge.GetFrameSection(c);
                            // Looks the section up twice, once for the material and once for the
                            // area. A missing section gives material 0 and area 0, so the frame
                            // adds no volume.
                            int m = (SectionStoreAccess.TryGetSection(sid, out StructuralSection sec1) && sec1 != null) ? sec1.Material : 0;
                            double ar = (SectionStoreAccess.TryGetSection(sid, out StructuralSection sec2) && sec2 != null) ? sec2.A : 0.0;
                            double len1 = StructuralModelAnalysisBridge.GetFrameLength(c);
                            concreteTotal[m] += ar * len1;
                            concreteW[m] += ar * len1 * ((MaterialStoreAccess.TryGetMaterial(m, out StructuralMaterial m1) && m1 != null) ? m1.WperV : 0.0);
                        }
                    }
                }
            }
            // Column concrete uses the same per-frame sum as beams, over the column elements.
            if (_chkColumns.Checked)
            {
                for (int i = 1; i <= Aamood.Number; i++)
                {
                    if (mf.AamoodElement[i] == null) continue;
                    int n = mf.AamoodElement[i].SpanNumber;
                    for (int j = 1; j <= n; j++)
                    {
                        for (int k = 1; k <= mf.AamoodElement[i].SpanBeamsNumber[j]; k++)
                        {
                            int c = mf.AamoodElement[i].SpanBeams[j, k];
                            int sid = StructuralModelAnalysisBridge.GetFrameSection(c);
                            int m = (SectionStoreAccess.TryGetSection(sid, out StructuralSection sec1) && sec1 != null) ? sec1.Material : 0;
                            double ar = (SectionStoreAccess.TryGetSection(sid, out StructuralSection sec2) && sec2 != null) ? sec2.A : 0.0;
                            double len1 = StructuralModelAnalysisBridge.GetFrameLength(c);
                            concreteTotal[m] += ar * len1;
                            concreteW[m] += ar * len1 * ((MaterialStoreAccess.TryGetMaterial(m, out StructuralMaterial m1) && m1 != null) ? m1.WperV : 0.0);
                        }
                    }
                }
            }
            // Slabs and walls: the shell's area times the thickness of its slab or wall section.
            for (int i = 1; i <= StructuralModelAnalysisBridge.GetShellCount(); i++)
            {
                // Shell type 1 reads a slab section, and types 2 and 3 read a wall section. Any
                // other type, or a missing section, leaves m at 0 and is skipped below.
                int type = StructuralModelAnalysisBridge.GetShellType(i);
                int sid = StructuralModelAnalysisBridge.GetShellSection(i);
                int m = 0;
                double t = 0.0;
                if (type == 1 && SlabStoreAccess.TryGetSlab(sid, out StructuralSlab slab) && slab != null) { m = slab.MaterialIndex; t = slab.Thickness; }
                else if ((type == 2 || type == 3) && WallStoreAccess.TryGetWall(sid, out StructuralWall wall) && wall != null) { m = wall.MaterialIndex; t = wall.Thickness; }
                // Also skips materials outside 1 to Material.Number, which keeps the array index
                // in range.
                if (m < 1 || m > Material.Number) continue;
                double v = StructuralModelAnalysisBridge.GetShellArea(i) * t;
                concreteTotal[m] += v;
                concreteW[m] += v * ((MaterialStoreAccess.TryGetMaterial(m, out StructuralMaterial m1) && m1 != null) ? m1.WperV : 0.0);
            }

            // Adds one concrete row per material that has a non-zero volume, in material order.
            // Volumes and weights are rounded to three decimals.
            for (int k = 1; k <= Material.Number; k++)
            {
                if (concreteTotal[k] == 0) continue;
                string n = (MaterialStoreAccess.TryGetMaterial(k, out StructuralMaterial m) && m != null) ? m.Name : "";
                _concreteGrid.Rows.Add(n, Math.Round(concreteTotal[k], 3), Math.Round(concreteW[k], 3));
            }
        }

        /// <summary>
        /// Totals bar length by diameter and steel slot. A bar whose diameter is not one of the 16
        /// listed values, or whose material has no steel slot, adds to no cell of _lengthI.
        /// </summary>
        private void AggregateByDiameter()
        {
            _di = new int[20];
            _ariaI = new double[20];
            _lengthI = new double[20, _steelNumber + 1];
            // vals[0] is a placeholder, so that vals[i] lines up with the 1-based diameter slots 1
            // to 16.
            int[] vals = { 0, 6, 8, 10, 12, 14, 16, 18, 20, 22, 25, 26, 28, 32, 36, 40, 50 };
            for (int i = 1; i <= 16; i++)
            {
                _di[i] = vals[i];
                _ariaI[i] = Math.PI * _di[i] * _di[i] / 4.0 / 1000000.0;
            }

            // For every steel slot and diameter, scans all bars and adds length × piece count. For
            // example, 12 bars of 16 mm and 6 m in slot 1 add 72 to _lengthI[6, 1], since 16 is
            // the sixth listed value.
            for (int k = 1; k <= _steelNumber; k++)
            {
                for (int i = 1; i <= 16; i++)
                {
                    for (int j = 1; j <= _barNumber; j++)
                    {
                        if (_barD[j] == _di[i] && SteelSlot(_barMaterial[j]) == k)
                            _lengthI[i, k] += _barLength[j] * _barNumberNumber[j];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the 1-based steel slot of a material id, or 0 when the id is not a steel
        /// material or the steel list has not been built yet.
        /// </summary>
        private int SteelSlot(int materialId)
        {
            if (_steelId == null) return 0;
            for (int i = 1; i <= _steelNumber; i++)
            {
                if (_steelId[i] == materialId) return i;
            }
            return 0;
        }

        /// <summary>
        /// Picks the material id used for a bar: preferred if it is steel, else alternate if it is
        /// steel, else the first steel material. With no steel at all, it returns preferred when
        /// positive, otherwise alternate. For example, with steel ids 2 and 5, the calls (3, 5) and
        /// (3, 4) return 5 and 2.
        /// </summary>
        private int ResolveSteelMaterialId(int preferred, int alternate)
        {
            if (SteelSlot(preferred) > 0) return preferred;
            if (SteelSlot(alternate) > 0) return alternate;
            if (_steelNumber >= 1) return _steelId[1];
            return preferred > 0 ? preferred : alternate;
        }

        /// <summary>
        /// Looks up name and density first from the material's steel slot, then from the material
        /// store directly, then from the first steel slot. With none of these it returns an empty
        /// name and a density of 0, which makes the bar's weight 0.
        /// </summary>
        private void ResolveSteelDisplay(int materialId, out string name, out double density)
        {
            int slot = SteelSlot(materialId);
            if (slot >= 1)
            {
                name = _steelName[slot] ?? "";
                density = _steelW[slot];
                return;
            }
            if (MaterialStoreAccess.TryGetMaterial(materialId, out StructuralMaterial mat) && mat != null)
            {
                name = mat.Name ?? "";
                density = mat.MassPerVolume;
                return;
            }
            if (_steelNumber >= 1)
            {
                name = _steelName[1] ?? "";
                density = _steelW[1];
                return;
            }
            name = "";
            density = 0;
        }

        /// <summary>
        /// Returns the section of the first frame of the beam's first span. It returns 0 when that
        /// frame number is not positive or when any step throws, for example an unset element or
        /// array.
        /// </summary>
        private static int FrameSectionOfJaez(MainForm mf, int jaezIndex)
        {
            try
            {
                int c = mf.JaezElement[jaezIndex].SpanBeams[1, 1];
                if (c > 0) return StructuralModelAnalysisBridge.GetFrameSection(c);
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Does the same for a column element: the section of its first span's first frame, or 0 on
        /// a non-positive frame or any exception.
        /// </summary>
        private static int FrameSectionOfAamood(MainForm mf, int aamoodIndex)
        {
            try
            {
                int c = mf.AamoodElement[aamoodIndex].SpanBeams[1, 1];
                if (c > 0) return StructuralModelAnalysisBridge.GetFrameSection(c);
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Refills the bar list from beams, columns and strips, as the check boxes select. Each
        /// element's longitudinal and transverse bars get material ids resolved from its section's
        /// two rebar materials.
        /// </summary>
        private void CollectBars(MainForm mf)
        {
            _barNumber = 0;
            // The list holds at most 999 bars at indices 1 to 999. Each bar can have up to 99
            // segment lengths.
            _barPointNumbers = new int[1000];
            _barD = new int[1000];
            _barLength = new double[1000];
            _partLength = new double[1000, 100];
            _barNumberNumber = new int[1000];
            _barType = new int[1000];
            _barMaterial = new int[1000];
            // partL is a scratch buffer shared by every collection call. Each call overwrites it
            // with the current bar's segment lengths before copying them into _partLength.
            double[] partL = new double[100];

            if (_chkBeams.Checked)
            {
                for (int I = 1; I <= Jaez.Number; I++)
                {
                    if (mf.JaezElement[I] == null) continue;
                    // Reads the section from the beam's first frame, and takes rebar material 1
                    // for longitudinal bars and rebar material 2 for stirrups.
                    int c = FrameSectionOfJaez(mf, I);
                    int mL = (SectionStoreAccess.TryGetSection(c, out StructuralSection secJ) && secJ != null) ? secJ.RebarMaterial1 : 0;
                    int mT = (SectionStoreAccess.TryGetSection(c, out StructuralSection secJ2) && secJ2 != null) ? secJ2.RebarMaterial2 : 0;
                    // ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId turns the section's
                    // rebar material values into material ids.
                    int slotL = ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId(mL);
                    int slotT = ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId(mT);
                    // Each bar kind prefers its own material and falls back to the other one.
                    // Longitudinal bars and stirrups therefore stay on a steel material when only
                    // one of the two is set.
                    int materialLong = ResolveSteelMaterialId(slotL, slotT);
                    int materialTransverse = ResolveSteelMaterialId(slotT, slotL);
                    // The lambdas give CollectLongBars the same per-bar access for beams and
                    // strips, which use the plain member names, and for columns, which use the
                    // members ending in D.
                    if (_chkLong.Checked)
                        CollectLongBars(mf.JaezElement[I].ReinforcementBarNumber,
                            i => mf.JaezElement[I].ReinforcementDiameter[i],
                            i => mf.JaezElement[I].ReinforcementPointNumbers[i],
                            i => mf.JaezElement[I].ReinforcementNumber[i],
                            (i, j) => (mf.JaezElement[I].ReinforcementPointXR[i, j],
                                       mf.JaezElement[I].ReinforcementPointYR[i, j],
                                       mf.JaezElement[I].ReinforcementPointZR[i, j]),
                            materialLong, partL);
                    if (_chkStirrups.Checked)
                        CollectJaezStirrups(mf.JaezElement[I], materialTransverse, partL);
                }
            }

            // Column bars are collected like beam bars. The difference is that each longitudinal
            // bar line counts as one piece and each stirrup set counts once.
            if (_chkColumns.Checked)
            {
                for (int I = 1; I <= Aamood.Number; I++)
                {
                    if (mf.AamoodElement[I] == null) continue;
                    int c = FrameSectionOfAamood(mf, I);
                    int mL = (SectionStoreAccess.TryGetSection(c, out StructuralSection secA) && secA != null) ? secA.RebarMaterial1 : 0;
                    int mT = (SectionStoreAccess.TryGetSection(c, out StructuralSection secA2) && secA2 != null) ? secA2.RebarMaterial2 : 0;
                    int slotL = ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId(mL);
                    int slotT = ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId(mT);
                    int materialLong = ResolveSteelMaterialId(slotL, slotT);
                    int materialTransverse = ResolveSteelMaterialId(slotT, slotL);
                    // For columns, the count lambda always returns 1, so every bar line in the
                    // element is a single bar.
                    if (_chkLong.Checked)
                        CollectLongBars(mf.AamoodElement[I].ReinforcementBarNumberD,
                            i => mf.AamoodElement[I].ReinforcementDiameterD[i],
                            i => mf.AamoodElement[I].ReinforcementPointNumbersD[i],
                            i => 1,
                            (i, j) => (mf.AamoodElement[I].ReinforcementPointXRD[i, j],
                                       mf.AamoodElement[I].ReinforcementPointYRD[i, j],
                                       mf.AamoodElement[I].ReinforcementPointZRD[i, j]),
                            materialLong, partL);
                    if (_chkStirrups.Checked)
                        CollectStirrupsClosedYz(mf.AamoodElement[I].stirrupsNumber,
                            i => mf.AamoodElement[I].stirrupDiameter[i],
                            i => mf.AamoodElement[I].stirrupPointNumbers[i],
                            () => 1,
                            (i, j) => (mf.AamoodElement[I].stirrupPointYR[i, j], mf.AamoodElement[I].stirrupPointZR[i, j]),
                            materialTransverse, partL);
                }
            }

            // Strips multiply both bar and stirrup counts by the strip's duplicated count.
            if (_chkStrips.Checked)
            {
                for (int I = 1; I <= Strip.Number; I++)
                {
                    if (mf.StripElement[I] == null) continue;
                    int dup = Strip.duplicated[I];
                    int matRaw = Strip.Rebar[I];
                    int slot = ProjectBarScheduleBuilder.MapSteelListIndexToMaterialId(matRaw);
                    // When the mapping gives no material id, the strip's raw rebar value is used
                    // as the id instead. Both bar kinds then resolve from that one value.
                    if (slot < 1) slot = matRaw;
                    int materialLong = ResolveSteelMaterialId(slot, slot);
                    int materialTransverse = ResolveSteelMaterialId(slot, slot);
                    if (_chkLong.Checked)
                        CollectLongBars(mf.StripElement[I].ReinforcementBarNumber,
                            i => mf.StripElement[I].ReinforcementDiameter[i],
                            i => mf.StripElement[I].ReinforcementPointNumbers[i],
                            i => mf.StripElement[I].ReinforcementNumber[i] * dup,
                            (i, j) => (mf.StripElement[I].ReinforcementPointXR[i, j],
                                       mf.StripElement[I].ReinforcementPointYR[i, j],
                                       mf.StripElement[I].ReinforcementPointZR[i, j]),
                            materialLong, partL);
                    if (_chkStirrups.Checked)
                        CollectStirrupsClosedYz(mf.StripElement[I].stirrupsNumber,
                            i => mf.StripElement[I].stirrupDiameter[i],
                            i => mf.StripElement[I].stirrupPointNumbers[i],
                            () => dup,
                            (i, j) => (mf.StripElement[I].stirrupPointYR[i, j], mf.StripElement[I].stirrupPointZR[i, j]),
                            materialTransverse, partL);
                }
            }
        }

        /// <summary>
        /// Feeds a beam element's stirrups to the closed-loop collector, counting each stirrup set
        /// once.
        /// </summary>
        private void CollectJaezStirrups(JaezElements jz, int material, double[] partL)
        {
            if (jz == null) return;
            CollectStirrupsClosedYz(jz.stirrupsNumber,
                i => jz.stirrupDiameter[i],
                i => jz.stirrupPointNumbers[i],
                () => 1,
                (i, j) => (jz.stirrupPointYR[i, j], jz.stirrupPointZR[i, j]),
                material, partL);
        }

        /// <summary>
        /// Measures each longitudinal bar as the sum of straight 3D segments between its
        /// consecutive points. It then either adds its pieces to an equal bar already in the list,
        /// or appends it as a new bar of type 1.
        /// </summary>
        private void CollectLongBars(int count, Func<int, int> diameter, Func<int, int> pointNumbers,
            Func<int, int> number, Func<int, int, (double x, double y, double z)> point,
            int material, double[] partL)
        {
            if (count < 1) return;
            for (int i = 1; i <= count; i++)
            {
                int beamD = diameter(i);
                int ptCount = pointNumbers(i);
                // Bars with no diameter or fewer than two points have no length and are skipped.
                if (beamD <= 0 || ptCount < 2) continue;
                int BNumber = number(i);
                // A count below 1 is treated as a single piece.
                if (BNumber < 1) BNumber = 1;

                double Length = 0;
                // A bar with n points has n-1 segments. For example, points (0,0,0), (0,0,0.5) and
                // (6,0,0.5) give segments of 0.5 and 6, a length of 6.5.
                for (int j = 1; j < ptCount; j++)
                {
                    var a = point(i, j);
                    var b = point(i, j + 1);
                    double d = AmsDraw.Length3D(a.x, a.y, a.z, b.x, b.y, b.z);
                    partL[j] = d;
                    Length += d;
                }

                bool Found = false;
                for (int j = 1; j <= _barNumber; j++)
                {
                    // A bar matches an existing entry only when diameter, material and point count
                    // are all equal, and its total length differs by at most 0.01. Segment lengths
                    // are not compared.
                    if (_barD[j] == beamD && _barMaterial[j] == material && ptCount == _barPointNumbers[j])
                    {
                        if (Math.Abs(_barLength[j] - Length) <= 0.01 && _barType[j] == 1)
                        {
                            _barNumberNumber[j] += BNumber;
                            Found = true;
                            break;
                        }
                    }
                }
                if (Found) continue;
                // Once 999 bars are listed, the method returns, so the remaining bars of this call
                // are not added. Bars already listed still add their counts.
                if (_barNumber >= 999) return;
                _barNumber++;
                _barPointNumbers[_barNumber] = ptCount;
                for (int j = 1; j <= ptCount; j++)
                    _partLength[_barNumber, j] = partL[j];
                _barType[_barNumber] = 1;
                _barD[_barNumber] = beamD;
                _barLength[_barNumber] = Length;
                _barNumberNumber[_barNumber] = BNumber;
                _barMaterial[_barNumber] = material;
            }
        }

        /// <summary>
        /// Measures each stirrup as a closed loop in the section's y–z plane, adds 0.1 to it and
        /// rounds the result. It then either adds pieces to an equal stirrup, or appends a new bar
        /// of type 2.
        /// </summary>
        private void CollectStirrupsClosedYz(int count, Func<int, int> diameter, Func<int, int> pointNumbers,
            Func<int> number, Func<int, int, (double y, double z)> sectionPoint,
            int material, double[] partL)
        {
            if (count < 1) return;
            for (int i = 1; i <= count; i++)
            {
                int beamD = diameter(i);
                int ptCount = pointNumbers(i);
                if (beamD <= 0 || ptCount < 2) continue;
                int BNumber = number();
                if (BNumber < 1) BNumber = 1;

                double Length = 0;
                // The last point joins back to the first. For example, a rectangle with corners
                // (0,0), (0.3,0), (0.3,0.5) and (0,0.5) has the four sides 0.3, 0.5, 0.3 and 0.5,
                // giving 1.6.
                for (int j = 1; j <= ptCount; j++)
                {
                    var p1 = sectionPoint(i, j);
                    int nxt = j < ptCount ? j + 1 : 1;
                    var p2 = sectionPoint(i, nxt);
                    double dy = p2.y - p1.y;
                    double dz = p2.z - p1.z;
                    double d = Math.Sqrt(dy * dy + dz * dz);
                    partL[j] = d;
                    Length += d;
                }
                // The fixed 0.1 is added to every loop, and the result is rounded to millimetres.
                // The rectangle above becomes 1.7.
                Length += 0.1;
                Length = Math.Round(Length, 3);
                // Loops that are still effectively zero long after the addition are skipped.
                if (Length < 0.000001) continue;

                bool Found = false;
                for (int j = 1; j <= _barNumber; j++)
                {
                    if (_barD[j] != beamD || _barMaterial[j] != material || ptCount != _barPointNumbers[j]) continue;
                    // A stirrup matches an existing entry when diameter, material and point count
                    // are equal, the total length is within 0.02, and every segment is within
                    // 0.015 of the existing one.
                    if (Math.Abs(_barLength[j] - Length) > 0.02) continue;
                    bool samePart = true;
                    for (int k = 1; k <= ptCount; k++)
                    {
                        if (Math.Abs(_partLength[j, k] - partL[k]) > 0.015)
                        {
                            samePart = false;
                            break;
                        }
                    }
                    // The match must also be a stirrup, so a longitudinal bar with the same
                    // numbers is never merged into it.
                    if (!samePart || _barType[j] != 2) continue;
                    _barNumberNumber[j] += BNumber;
                    Found = true;
                    break;
                }
                if (Found) continue;
                if (_barNumber >= 999) return;
                _barNumber++;
                _barPointNumbers[_barNumber] = ptCount;
                for (int j = 1; j <= ptCount; j++)
                    _partLength[_barNumber, j] = partL[j];
                _barType[_barNumber] = 2;
                _barD[_barNumber] = beamD;
                _barLength[_barNumber] = Length;
                _barNumberNumber[_barNumber] = BNumber;
                _barMaterial[_barNumber] = material;
            }
        }

        /// <summary>
        /// Copies the schedule grid to the clipboard as an HTML table and as tab-separated text.
        /// When License.CanSaveOrExport returns false, it shows the blocked message and copies
        /// nothing.
        /// </summary>
        public void CopyHtmlToClipboard()
        {
            if (!License.CanSaveOrExport())
            {
                License.ShowExportBlocked(this);
                return;
            }
            string html = BuildHtmlTable();
            string text = BuildPlainText();
            CopyHtmlFormat(html, text);
        }

        /// <summary>
        /// Wraps the fragment in the clipboard HTML format. A header gives the byte offsets, in
        /// UTF-8, of the HTML document and of the fragment inside it.
        /// </summary>
        private static void CopyHtmlFormat(string htmlFragment, string plainText)
        {
            string html = "<html><body><!--StartFragment-->" + htmlFragment + "<!--EndFragment--></body></html>";
            var enc = Encoding.UTF8;
            // Each placeholder is seven characters wide, the same width as the seven-digit numbers
            // written later. The byte length of this template therefore equals that of the final
            // header.
            const string header =
                "Version:0.9\r\n" +
                "StartHTML:<<<<<<1\r\n" +
                "EndHTML:<<<<<<2\r\n" +
                "StartFragment:<<<<<<3\r\n" +
                "EndFragment:<<<<<<4\r\n";
            byte[] headerBytes = enc.GetBytes(header);
            byte[] startFrag = enc.GetBytes("<html><body><!--StartFragment-->");
            byte[] frag = enc.GetBytes(htmlFragment);
            byte[] endFrag = enc.GetBytes("<!--EndFragment--></body></html>");

            // The offsets are counted from the start of the header. The header is 93 bytes and the
            // opening wrapper 32, so StartHTML is 93 and StartFragment is 125. A 1000-byte
            // fragment then gives EndFragment 1125 and EndHTML 1157.
            int startHtml = headerBytes.Length;
            int startFragmentPos = startHtml + startFrag.Length;
            int endFragmentPos = startFragmentPos + frag.Length;
            int endHtml = endFragmentPos + endFrag.Length;

            string formatted = string.Format(CultureInfo.InvariantCulture,
                "Version:0.9\r\nStartHTML:{0:0000000}\r\nEndHTML:{1:0000000}\r\nStartFragment:{2:0000000}\r\nEndFragment:{3:0000000}\r\n",
                startHtml, endHtml, startFragmentPos, endFragmentPos);

            // Puts both formats in one data object, so applications that take HTML get the table
            // and others get the tab-separated text.
            var data = new DataObject();
            data.SetData(DataFormats.Html, formatted + html);
            data.SetData(DataFormats.UnicodeText, plainText);
            // With copy set to true, the data stays on the clipboard after the form or the
            // application closes.
            Clipboard.SetDataObject(data, copy: true);
        }

        /// <summary>
        /// Builds the HTML table from the grid as displayed: headers, every cell's text and the
        /// total line. The values therefore match what the user sees, including the multipliers.
        /// </summary>
        private string BuildHtmlTable()
        {
            var sb = new StringBuilder();
            sb.Append("<table border='1' cellspacing='0' cellpadding='3' style='border-collapse:collapse;font-family:Tahoma;font-size:10pt;'>");
            sb.Append("<tr style='background:#e8e8e8;'>");
            for (int c = 0; c < _schedGrid.ColumnCount; c++)
                sb.Append("<th>").Append(HtmlEnc(_schedGrid.Columns[c].HeaderText)).Append("</th>");
            sb.Append("</tr>");
            for (int r = 0; r < _schedGrid.Rows.Count; r++)
            {
                var gr = _schedGrid.Rows[r];
                string style = "";
                // Total rows are recognised by the red component of their background, 180 for
                // story totals and 160 for the others. The colours are the ones FillScheduleRows
                // sets.
                if (gr.DefaultCellStyle.BackColor.R == 180) style = " bgcolor='#B4E6B4'";
                else if (gr.DefaultCellStyle.BackColor.R == 160) style = " bgcolor='#A0BEF0'";
                sb.Append("<tr").Append(style).Append(">");
                for (int c = 0; c < _schedGrid.ColumnCount; c++)
                {
                    object v = gr.Cells[c].Value;
                    sb.Append("<td>").Append(HtmlEnc(v == null ? "" : v.ToString())).Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            // Appends the total weight line, using the same label, value and unit as the bottom
            // bar.
            sb.Append("<p>").Append(HtmlEnc(_totalLabel.Text)).Append(" ").Append(HtmlEnc(_totalBox.Text))
              .Append(" ").Append(HtmlEnc(_unitLabel.Text)).Append("</p>");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the same content as tab-separated text, with the header row first and the total
        /// line last. Empty cells become empty fields, so the columns stay aligned.
        /// </summary>
        private string BuildPlainText()
        {
            var sb = new StringBuilder();
            for (int c = 0; c < _schedGrid.ColumnCount; c++)
            {
                if (c > 0) sb.Append('\t');
                sb.Append(_schedGrid.Columns[c].HeaderText);
            }
            sb.AppendLine();
            for (int r = 0; r < _schedGrid.Rows.Count; r++)
            {
                var gr = _schedGrid.Rows[r];
                for (int c = 0; c < _schedGrid.ColumnCount; c++)
                {
                    if (c > 0) sb.Append('\t');
                    object v = gr.Cells[c].Value;
                    sb.Append(v == null ? "" : v.ToString());
                }
                sb.AppendLine();
            }
            sb.Append(_totalLabel.Text).Append(' ').Append(_totalBox.Text).Append(' ').Append(_unitLabel.Text);
            return sb.ToString();
        }

        /// <summary>
        /// Escapes &amp;, &lt; and &gt;, which is enough for the cell and paragraph text it is used
        /// on. Null and empty strings return an empty string.
        /// </summary>
        private static string HtmlEnc(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Lets the user pick beams and export options, then passes both to
        /// BeamAutocadSheetComposer. A null pick means the picker was cancelled, and an empty pick
        /// shows an error message.
        /// </summary>
        private void ExportAllToAutocad()
        {
            if (!License.CanSaveOrExport())
            {
                License.ShowExportBlocked(this);
                return;
            }
            List<int> selected = BeamAutocadBeamPicker.Prompt(this);
            if (selected == null) return;
            if (selected.Count < 1)
            {
                UiLang.MsgError("No beams selected.", "لم يتم تحديد أي جائز.", "Балки не выбраны.");
                return;
            }
            // A null options result means the options prompt was cancelled, and nothing is
            // exported.
            BeamAutocadExportOptions opts = BeamAutocadExportOptions.PromptForProject(this, false);
            if (opts == null) return;
            BeamAutocadSheetComposer.ExportAllProjectBeams(this, opts, selected);
        }

        /// <summary>
        /// Lets the user pick beams and a DXF file, then exports them with BeamDxfSheetComposer
        /// using default options plus the chosen path.
        /// </summary>
        private void ExportSelectedToDxf()
        {
            if (!License.CanSaveOrExport())
            {
                License.ShowExportBlocked(this);
                return;
            }
            List<int> selected = BeamAutocadBeamPicker.Prompt(this);
            if (selected == null) return;
            if (selected.Count < 1)
            {
                UiLang.MsgError("No beams selected.", "لم يتم تحديد أي جائز.", "Балки не выбраны.");
                return;
            }
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "AutoCAD DXF (*.dxf)|*.dxf";
                sfd.DefaultExt = "dxf";
                // The suggested file name comes from the open project's file name. An empty name,
                // or a failure to read it, falls back to "AMS_Beams".
                string proj = "";
                try
                { if (!string.IsNullOrWhiteSpace(Myglobals.TheFileName)) proj = Path.GetFileNameWithoutExtension(Myglobals.TheFileName); }
                catch { }
                if (string.IsNullOrWhiteSpace(proj)) proj = "AMS_Beams";
                sfd.FileName = proj + "_Beams.dxf";
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                // Starts from default options and turns on saving as DXF to the chosen path, with
                // general notes and the project name.
                BeamAutocadExportOptions opts = BeamAutocadExportOptions.CreateDefault();
                opts.SaveDwg = true;
                opts.SaveAsDxf = true;
                opts.DwgPath = sfd.FileName;
                opts.IncludeGeneralNotes = true;
                opts.ProjectName = proj;
                BeamDxfSheetComposer.ExportAllProjectBeams(this, opts, selected);
            }
        }

        /// <summary>
        /// Places the picked beams on new drawing sheets through SheetBeamDesignPlacement. Any
        /// exception it throws is shown in a message box instead of escaping the menu handler.
        /// </summary>
        private void AddSelectedToDrawingSheets()
        {
            List<int> selected = BeamAutocadBeamPicker.Prompt(this);
            if (selected == null) return;
            if (selected.Count < 1)
            {
                UiLang.MsgError("No beams selected.", "لم يتم تحديد أي جائز.", "Балки не выбраны.");
                return;
            }
            try
            {
                int n = SheetBeamDesignPlacement.PlaceBatchNewSheets(selected, out Guid sheetId);
                // A result below 1 means no sheet was placed, and an error is shown instead of the
                // success message.
                if (n < 1)
                {
                    UiLang.MsgError("Could not place beam sheets.", "تعذر وضع لوحات التفريد.", "Не удалось разместить листы.");
                    return;
                }
                MainForm mf = MainForm.TryGetMainForm();
                // Opens the returned sheet in the main form when there is one and the id is not
                // empty.
                if (mf != null && sheetId != Guid.Empty) mf.OpenSheetDocument(sheetId);
                UiLang.MsgInfo(
                    "Created " + n + " drawing sheet(s).",
                    "تم إنشاء " + n + " لوحة رسم.",
                    "Создано листов: " + n + ".");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Asks for a file name and writes the whole schedule model there. A write error is shown
        /// in a message box rather than thrown.
        /// </summary>
        private void ExportTableXml()
        {
            if (!License.CanSaveOrExport())
            {
                License.ShowExportBlocked(this);
                return;
            }
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "XML (*.xml)|*.xml";
                sfd.FileName = "ProjectBarSchedule.xml";
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    WriteTableXml(sfd.FileName);
                    MessageBox.Show(this, Myglobals.TheLanguage == 1 ? "تم التصدير." : "Exported.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Asks for a file name and writes only the bar rows of the model there. A write error is
        /// shown in a message box.
        /// </summary>
        private void ExportBarsXml()
        {
            if (!License.CanSaveOrExport())
            {
                License.ShowExportBlocked(this);
                return;
            }
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "XML (*.xml)|*.xml";
                sfd.FileName = "ProjectBars.xml";
                if (sfd.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    WriteBarsXml(sfd.FileName);
                    MessageBox.Show(this, Myglobals.TheLanguage == 1 ? "تم التصدير." : "Exported.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes the model, not the grid, as XML. The root holds the total weight, then the
        /// diameter list, then one Row element per model row, each with its weights per diameter.
        /// Decimals use the invariant culture, so the files read the same in any locale.
        /// </summary>
        private void WriteTableXml(string path)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("ProjectBarSchedule");
                w.WriteAttributeString("totalWeightTon", _model.GrandTotalTon.ToString("0.####", CultureInfo.InvariantCulture));
                w.WriteStartElement("DiameterColumns");
                foreach (int d in _model.DiameterColumns)
                    w.WriteElementString("Diameter", d.ToString());
                w.WriteEndElement();
                w.WriteStartElement("Rows");
                foreach (var r in _model.Rows)
                {
                    w.WriteStartElement("Row");
                    // The kind attribute holds the enum name, so a reader can tell bar rows from
                    // total rows.
                    w.WriteAttributeString("kind", r.Kind.ToString());
                    if (r.Kind == ProjectBarScheduleRowKind.Bar)
                    {
                        w.WriteElementString("Story", r.StoryName ?? "");
                        w.WriteElementString("SimilarStories", r.SimilarStories.ToString());
                        w.WriteElementString("Beam", r.BeamName ?? "");
                        w.WriteElementString("SimilarBeams", r.SimilarBeams.ToString());
                        w.WriteElementString("BarLabel", r.BarLabel ?? "");
                        w.WriteElementString("MaterialId", r.MaterialId.ToString());
                        w.WriteElementString("Material", r.MaterialName ?? "");
                        w.WriteElementString("BarIndex", r.BarIndex.ToString());
                        w.WriteElementString("BarCount", r.BarCount.ToString());
                        w.WriteElementString("Diameter", r.DiameterMm.ToString());
                        w.WriteElementString("IsStirrup", r.IsStirrup ? "1" : "0");
                        w.WriteElementString("TotalCount", r.TotalCount.ToString());
                        w.WriteElementString("LengthM", Inv(r.LengthM));
                        w.WriteElementString("UnitWeightTonPerM", Inv(r.UnitWeightTonPerM));
                        w.WriteElementString("WeightTon", Inv(r.WeightTon));
                    }
                    else
                    {
                        // Total rows write only their label, plus the story name when they have
                        // one.
                        w.WriteElementString("Label", r.BarLabel ?? "");
                        if (!string.IsNullOrEmpty(r.StoryName))
                            w.WriteElementString("Story", r.StoryName);
                    }
                    // Every row, bar or total, lists a weight for every diameter column, including
                    // zeros. The list therefore has the same length and order as DiameterColumns.
                    w.WriteStartElement("WeightsByDiameter");
                    foreach (int d in _model.DiameterColumns)
                    {
                        double v = ProjectBarScheduleBuilder.WeightForDiameter(r, d, _model.DiameterColumns);
                        w.WriteStartElement("W");
                        w.WriteAttributeString("d", d.ToString());
                        w.WriteAttributeString("ton", Inv(v));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes one Bar element per bar row of the model, with story, beam, index, diameter,
        /// material, total count, length, unit weight and weight. Total rows are skipped.
        /// </summary>
        private void WriteBarsXml(string path)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("Bars");
                foreach (var r in _model.Rows)
                {
                    if (r.Kind != ProjectBarScheduleRowKind.Bar) continue;
                    w.WriteStartElement("Bar");
                    w.WriteElementString("Story", r.StoryName ?? "");
                    w.WriteElementString("Beam", r.BeamName ?? "");
                    w.WriteElementString("Index", r.BarIndex.ToString());
                    w.WriteElementString("Diameter", r.DiameterMm.ToString());
                    w.WriteElementString("Material", r.MaterialName ?? "");
                    w.WriteElementString("Count", r.TotalCount.ToString());
                    w.WriteElementString("Length", Inv(r.LengthM));
                    w.WriteElementString("UnitWeightTonPerM", Inv(r.UnitWeightTonPerM));
                    w.WriteElementString("WeightTon", Inv(r.WeightTon));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        /// <summary>
        /// Formats a number in the invariant culture with up to six decimals, so the separator is
        /// always a period. For example, 0.0015783 becomes "0.001578".
        /// </summary>
        private static string Inv(double v)
        {
            return v.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
