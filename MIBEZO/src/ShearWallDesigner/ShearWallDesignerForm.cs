/*
 * Interactive designer window for reinforced-concrete wall piers, built on the shared SwModel. The
 * left grid lists SwModel.Piers. The story grid shows the selected pier's provided steel and
 * design results, and tabs show a 3D view, an elevation and section drawing, a P-M plot, the bar
 * schedule and notes. Control flows FillPiers → FillStories → FillSide, which refreshes the 3D
 * view and repaints both canvases. Edits to the story grid go through GridEdited → SwModel.SetEdit
 * → RefreshAll. The fields _pier and _story hold the current selection, and the _loading flag
 * stops the grids' own event handlers from reacting while rows are filled from code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO.ShearWallDesigner
{
    /// <summary>Designer for RC shear wall piers: story reinforcement table, P-M interaction, 3D reinforcement view,
    /// elevation/section detail and bar schedule.</summary>
    public sealed class ShearWallDesignerForm : Form
    {
        /// <summary>
        /// Created only in the Load handler and set back to null on close, so every use must check
        /// for null first.
        /// </summary>
        private SwGlView _gl;
        private readonly DataGridView _piers = new DataGridView();
        private readonly DataGridView _grid = new DataGridView();
        private readonly DataGridView _sched = new DataGridView();
        private readonly TabControl _tabs = new TabControl();
        private readonly Panel _glHost = new Panel();
        private readonly SwCanvas _detail = new SwCanvas();
        private readonly SwCanvas _pm = new SwCanvas();
        private readonly TextBox _notes = new TextBox();
        private readonly Label _summary = new Label();
        private readonly ComboBox _storyView = new ComboBox();
        /// <summary>
        /// True while grids or the story combo are filled from code, so SelectionChanged,
        /// SelectedIndexChanged and CellEndEdit handlers skip those changes and the selection is
        /// not rebuilt recursively.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Current pier, chosen by grid row index; rows in _piers are added in SwModel.Piers order,
        /// so the row index doubles as the list index.
        /// </summary>
        private SwPierRecord _pier;
        /// <summary>
        /// Current story of _pier; it should always be one of _pier.Stories, and it is cleared
        /// whenever the pier changes.
        /// </summary>
        private SwStoryRecord _story;
        private readonly string _initialPier;

        /// <summary>
        /// Bar diameters in mm offered by the diameter combo columns; each becomes an integer
        /// string such as "16", the same text N(d, "0") produces in FillRow.
        /// </summary>
        private static readonly double[] Dias = { 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 32 };

        public ShearWallDesignerForm() : this(null) { }

        public ShearWallDesignerForm(string initialPier)
        {
            // Pier name to select once the form has loaded; may be null.
            _initialPier = initialPier;
            Text = UiLang.T("Shear Wall Designer - ACI 318-19", "\u0645\u0635\u0645\u0645 \u062c\u062f\u0631\u0627\u0646 \u0627\u0644\u0642\u0635 - ACI 318-19",
                            "\u0420\u0430\u0441\u0447\u0451\u0442 \u0441\u0434\u0432\u0438\u0433\u043e\u0432\u044b\u0445 \u0441\u0442\u0435\u043d - ACI 318-19");
            // Initial window size in pixels.
            Width = 1500; Height = 900;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9f);
            Build();
            // The GL view is created only here, over _glHost; items are refreshed and the pier
            // grid is filled before SelectPier, because SelectPier maps a name to a row of _piers.
            Load += delegate
            {
                _gl = new SwGlView(_glHost);
                SwModel.RefreshItems();
                FillPiers();
                if (!string.IsNullOrEmpty(_initialPier)) SelectPier(_initialPier);
            };
            // Frees the GL view when the window closes and clears the field so later calls become
            // no-ops.
            FormClosed += delegate { if (_gl != null) _gl.Dispose(); _gl = null; };
        }

        /// <summary>
        /// Selects a pier by name, matched case-insensitively. If the model lacks that pier, it
        /// runs the design once through SwModel.EnsureRun, logging a failure instead of throwing.
        /// It returns false for an empty name or when no matching row exists.
        /// </summary>
        public bool SelectPier(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            bool ran = false;
            if (SwModel.FindPier(name) == null)
            {
                // The wait cursor is always restored in the finally block, even when the silent
                // run throws.
                Cursor = Cursors.WaitCursor;
                try { SwModel.EnsureRun(name); ran = true; }
                catch (Exception ex) { SwModel.Log.Add("Silent design run failed: " + ex.Message); }
                finally { Cursor = Cursors.Default; }
                // Rebuilds the pier grid so a pier created by the run has a row.
                FillPiers();
            }
            // The run log is shown only when EnsureRun completed without throwing and left
            // messages.
            if (ran && SwModel.Log.Count > 0) _notes.Text = string.Join(Environment.NewLine, SwModel.Log.ToArray());
            // Finds the list index of the pier; because rows follow SwModel.Piers, the same index
            // picks the grid row.
            int idx = -1;
            for (int i = 0; i < SwModel.Piers.Count; i++)
                if (string.Equals(SwModel.Piers[i].Name, name, StringComparison.OrdinalIgnoreCase)) { idx = i; break; }
            // The index is also checked against the row count in case the grid has fewer rows than
            // the model list.
            if (idx < 0 || idx >= _piers.Rows.Count) return false;
            // _loading stops the selection change from reaching SelectPierFromGrid; _pier and
            // _story are instead set explicitly after the block.
            _loading = true;
            try
            {
                _piers.ClearSelection();
                _piers.Rows[idx].Selected = true;
                // Moving the current cell can throw in some grid states; the error is ignored
                // because the row is already selected.
                try { _piers.CurrentCell = _piers.Rows[idx].Cells[0]; } catch { }
            }
            finally { _loading = false; }
            // Clearing _story makes FillStories start on the first story of the new pier.
            _pier = SwModel.Piers[idx]; _story = null;
            FillStories();
            return true;
        }

        /// <summary>
        /// Forwards a mouse-wheel event received elsewhere to the 3D zoom, but only when the GL
        /// host is visible and the screen cursor lies inside its screen rectangle. Any exception is
        /// swallowed.
        /// </summary>
        public void HandleExternalMouseWheel(MouseEventArgs e)
        {
            try
            {
                if (_gl == null || !_glHost.IsHandleCreated || !_glHost.Visible) return;
                if (_glHost.RectangleToScreen(_glHost.ClientRectangle).Contains(Control.MousePosition)) _gl.ZoomByWheel(e.Delta);
            }
            catch { }
        }

        /// <summary>
        /// Builds every control once: the toolbar, the bottom summary strip, an outer splitter
        /// holding the pier grid, and an inner splitter holding the story grid over the tab set.
        /// Handlers are wired here, and each one later calls back into the grid-filling and drawing
        /// methods.
        /// </summary>
        private void Build()
        {
            ToolStrip bar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            bar.Items.Add(Btn("Load cases / combos...", delegate { PickLoads(); }));
            bar.Items.Add(Btn("Preferences...", delegate { Prefs(); }));
            bar.Items.Add(Btn("Run design", delegate { RunDesign(); }, true));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(Btn("Auto layout (this story)", delegate { ResetStory(); }));
            bar.Items.Add(Btn("Auto layout (this pier)", delegate { ResetPier(); }));
            bar.Items.Add(Btn("Copy story layout to all stories", delegate { CopyToAll(); }));
            bar.Items.Add(new ToolStripSeparator());
            bar.Items.Add(Btn("Report...", delegate { SaveReport(); }));
            bar.Items.Add(Btn("Bar schedule CSV...", delegate { SaveCsv(); }));
            Controls.Add(bar);

            _summary.Dock = DockStyle.Bottom; _summary.Height = 24; _summary.TextAlign = ContentAlignment.MiddleLeft;
            _summary.BackColor = Color.FromArgb(235, 238, 242);
            Controls.Add(_summary);

            SplitContainer outer = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Vertical, SplitterDistance = 380 };
            // WinForms docks controls from the back of the z-order first. Sending the toolbar back
            // and bringing the fill splitter forward lets the toolbar and summary take their edges
            // before the splitter fills what is left.
            Controls.Add(outer); outer.BringToFront(); bar.SendToBack();

            // left: pier list
            SetupGrid(_piers, true);
            // Column positions matter: RefreshRows writes cells 4 to 7, and FormatStatus reads the
            // status text from cell 7.
            _piers.Columns.Add("Pier", "Pier");
            _piers.Columns.Add("Lw", "Lw (mm)");
            _piers.Columns.Add("T", "t (mm)");
            _piers.Columns.Add("fc", "f'c");
            _piers.Columns.Add("kg", "Steel (kg)");
            _piers.Columns.Add("kgm3", "kg/m3");
            _piers.Columns.Add("dc", "max D/C");
            _piers.Columns.Add("st", "Status");
            // Any user selection in the pier grid rebuilds the story grid and side panels for that
            // pier.
            _piers.SelectionChanged += delegate { if (!_loading) SelectPierFromGrid(); };
            _piers.CellFormatting += FormatStatus;
            outer.Panel1.Controls.Add(_piers);

            // right: story table over the 3D / detail / PM / schedule / notes tabs
            SplitContainer inner = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 280 };
            outer.Panel2.Controls.Add(inner);

            SetupGrid(_grid, false);
            // 25 columns; other methods use their positions: 2 to 13 are the editable layout
            // inputs handled by GridEdited, and 24 holds the status text.
            string[] cols = { "Story", "z (m)", "Curtains", "Vert dia", "Vert sp", "Horiz dia", "Horiz sp", "BE len", "BE bars", "BE dia",
                              "Tie dia", "Tie sp", "Tie legs", "Cover", "rho_v req", "rho_v prov", "rho_h req", "rho_h prov", "As BE req", "As BE prov",
                              "D/C P-M", "D/C V", "Gov P-M", "Gov V", "Status" };
            foreach (string c in cols) _grid.Columns.Add(c, c);
            for (int i = 0; i < _grid.Columns.Count; i++)
            {
                _grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                // Leaves only columns 2 to 13 editable, which are exactly the cases handled by the
                // switch in GridEdited.
                _grid.Columns[i].ReadOnly = (i < 2 || i > 13); // 2=curtains, 3..6 vertical/horizontal steel, 7..9 BE, 10..13 ties + cover
            }
            // Swaps the vertical, horizontal, boundary and tie diameter columns for drop-down
            // lists of Dias, so those cells accept only listed sizes.
            ReplaceWithCombo(3, Dias); ReplaceWithCombo(5, Dias); ReplaceWithCombo(9, Dias); ReplaceWithCombo(10, Dias);
            _grid.CellEndEdit += GridEdited;
            _grid.CellFormatting += FormatStatus;
            // Choosing a story row only refreshes the side panels; the story grid itself is not
            // rebuilt.
            _grid.SelectionChanged += delegate { if (!_loading) SelectStoryFromGrid(); };
            inner.Panel1.Controls.Add(_grid);

            _tabs.Dock = DockStyle.Fill;

            // 3D tab with its own toolbar
            TabPage p3 = new TabPage("3D reinforcement");
            FlowLayoutPanel fb = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, FlowDirection = FlowDirection.LeftToRight };
            _storyView.DropDownStyle = ComboBoxStyle.DropDownList; _storyView.Width = 120;
            // Changing the 3D story filter re-sends data to the GL view, except while FillStories
            // resets the list.
            _storyView.SelectedIndexChanged += delegate { if (!_loading) Refresh3D(); };
            fb.Controls.Add(new Label { Text = "Show:", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            fb.Controls.Add(_storyView);
            fb.Controls.Add(MiniBtn("Iso", delegate { if (_gl != null) _gl.ViewIso(); }));
            fb.Controls.Add(MiniBtn("Elevation", delegate { if (_gl != null) _gl.ViewElevation(); }));
            fb.Controls.Add(MiniBtn("Plan", delegate { if (_gl != null) _gl.ViewPlan(); }));
            fb.Controls.Add(MiniBtn("Fit", delegate { if (_gl != null) _gl.Fit(); }));
            CheckBox chkTies = new CheckBox { Text = "Ties", Checked = true, AutoSize = true };
            // Each check box sets a display flag on the GL view, then rebuilds it so the change
            // shows at once.
            chkTies.CheckedChanged += delegate { if (_gl != null) { _gl.ShowTies = chkTies.Checked; _gl.Rebuild(); } };
            CheckBox chkHooks = new CheckBox { Text = "Hooks/bends", Checked = true, AutoSize = true };
            chkHooks.CheckedChanged += delegate { if (_gl != null) { _gl.ShowHooks = chkHooks.Checked; _gl.Rebuild(); } };
            CheckBox chkConc = new CheckBox { Text = "Concrete", Checked = true, AutoSize = true };
            chkConc.CheckedChanged += delegate { if (_gl != null) { _gl.ShowConcrete = chkConc.Checked; _gl.Rebuild(); } };
            fb.Controls.Add(chkTies); fb.Controls.Add(chkHooks); fb.Controls.Add(chkConc);
            fb.Controls.Add(new Label { Text = "  grey = web vertical, blue = boundary vertical, orange = horizontal, red = hoops, magenta = cross-ties", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            _glHost.Dock = DockStyle.Fill;
            p3.Controls.Add(_glHost); p3.Controls.Add(fb);
            _tabs.TabPages.Add(p3);

            TabPage p1 = new TabPage("Detail: elevation + section");
            _detail.Dock = DockStyle.Fill; _detail.PaintFn = PaintDetail;
            p1.Controls.Add(_detail);
            _tabs.TabPages.Add(p1);

            TabPage p2 = new TabPage("P-M interaction");
            _pm.Dock = DockStyle.Fill; _pm.PaintFn = PaintPm;
            p2.Controls.Add(_pm);
            _tabs.TabPages.Add(p2);

            TabPage p4 = new TabPage("Bar schedule");
            SetupGrid(_sched, false);
            string[] sc = { "Story", "Mark", "Dia (mm)", "Count", "Length (mm)", "Unit mass (kg/m)", "Weight (kg)", "Description", "Shape" };
            foreach (string c in sc) _sched.Columns.Add(c, c);
            p4.Controls.Add(_sched);
            _tabs.TabPages.Add(p4);

            TabPage p5 = new TabPage("Design notes / warnings");
            _notes.Multiline = true; _notes.ReadOnly = true; _notes.ScrollBars = ScrollBars.Both;
            _notes.Dock = DockStyle.Fill; _notes.Font = new Font("Consolas", 9f); _notes.WordWrap = false;
            p5.Controls.Add(_notes);
            _tabs.TabPages.Add(p5);

            // Only the GL rebuild depends on the 3D tab being selected; the two canvases are
            // invalidated on every tab change.
            _tabs.SelectedIndexChanged += delegate { if (_tabs.SelectedTab == p3 && _gl != null) _gl.Rebuild(); _detail.Invalidate(); _pm.Invalidate(); };
            inner.Panel2.Controls.Add(_tabs);
        }

        /// <summary>
        /// Creates a text-only toolbar button wired to the handler, optionally bold.
        /// </summary>
        private static ToolStripButton Btn(string t, EventHandler h, bool bold = false)
        {
            ToolStripButton b = new ToolStripButton(t) { DisplayStyle = ToolStripItemDisplayStyle.Text };
            if (bold) b.Font = new Font(b.Font, FontStyle.Bold);
            b.Click += h;
            return b;
        }
        /// <summary>
        /// Auto-sized small button for the 3D toolbar.
        /// </summary>
        private static Button MiniBtn(string t, EventHandler h) { Button b = new Button { Text = t, AutoSize = true, Height = 24 }; b.Click += h; return b; }

        /// <summary>
        /// Common grid setup. Full-row, single-row selection makes SelectedRows[0] the only
        /// selected row, which both selection handlers read. Users cannot add or delete rows, so
        /// grid rows stay one-to-one with model lists.
        /// </summary>
        private static void SetupGrid(DataGridView g, bool readOnly)
        {
            g.Dock = DockStyle.Fill;
            g.AllowUserToAddRows = false; g.AllowUserToDeleteRows = false; g.RowHeadersVisible = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect; g.MultiSelect = false;
            g.ReadOnly = readOnly; g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            g.BackgroundColor = Color.White; g.EnableHeadersVisualStyles = true;
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        /// <summary>
        /// Replaces the column at idx with a combo column of the same header and name. The new
        /// column does not keep the old settings, so sorting is switched off again. Each value is
        /// written as integer text, e.g. 12.0 becomes "12", matching the text FillRow puts in these
        /// cells.
        /// </summary>
        private void ReplaceWithCombo(int idx, double[] values)
        {
            DataGridViewColumn old = _grid.Columns[idx];
            DataGridViewComboBoxColumn c = new DataGridViewComboBoxColumn
            {
                HeaderText = old.HeaderText, Name = old.Name, FlatStyle = FlatStyle.Flat,
                DisplayStyleForCurrentCellOnly = true
            };
            foreach (double v in values) c.Items.Add(v.ToString("0", System.Globalization.CultureInfo.InvariantCulture));
            _grid.Columns.RemoveAt(idx);
            _grid.Columns.Insert(idx, c);
            _grid.Columns[idx].SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        /// <summary>
        /// Lets the user tick which load cases and combos feed the design. List entries are added
        /// in SwModel.Items order, so entry i maps back to Items[i]. Choices are copied back only
        /// on OK, and the early return on cancel also skips flagging the file as changed.
        /// </summary>
        private void PickLoads()
        {
            SwModel.RefreshItems();
            using (Form dlg = new Form { Text = "Load cases / combinations used for the wall design", Width = 420, Height = 480, StartPosition = FormStartPosition.CenterParent })
            {
                CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
                foreach (SwLoadItem it in SwModel.Items)
                    list.Items.Add((it.IsCombo ? "[Combo] " : "[Case] ") + it.Name + (it.Spectrum ? "  (spectrum: Max and Min)" : ""), it.Selected);
                Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK, Height = 32 };
                dlg.Controls.Add(list); dlg.Controls.Add(ok); dlg.AcceptButton = ok;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                for (int i = 0; i < SwModel.Items.Count; i++) SwModel.Items[i].Selected = list.GetItemChecked(i);
            }
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Opens a PropertyGrid on a new SwPrefsView. Results are not recomputed here; the button
        /// text tells the user to re-run the design. The file is flagged as changed whatever the
        /// dialog returns.
        /// </summary>
        private void Prefs()
        {
            using (Form dlg = new Form { Text = "Shear wall design preferences", Width = 560, Height = 640, StartPosition = FormStartPosition.CenterParent })
            {
                PropertyGrid pg = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new SwPrefsView(), ToolbarVisible = false };
                Button ok = new Button { Text = "OK (re-run the design to apply)", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK, Height = 32 };
                dlg.Controls.Add(pg); dlg.Controls.Add(ok);
                dlg.ShowDialog(this);
            }
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>
        /// Runs the full design. The progress callback writes the current step to the summary strip
        /// and calls Refresh, so it repaints while the UI thread is busy. A failure is shown in a
        /// message box, and the grids are still rebuilt afterwards.
        /// </summary>
        private void RunDesign()
        {
            Cursor = Cursors.WaitCursor;
            try { SwModel.Run(delegate(string step) { _summary.Text = "Integrating piers for " + step + " ..."; _summary.Refresh(); }); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, "Shear Wall Designer"); }
            finally { Cursor = Cursors.Default; }
            // FillPiers keeps the current pier by name, so the user stays on the same pier after a
            // re-run.
            FillPiers();
            // The log is written after FillPiers, so it replaces the per-pier notes that FillSide
            // has just written.
            if (SwModel.Log.Count > 0) _notes.Text = string.Join(Environment.NewLine, SwModel.Log.ToArray());
            Myglobals.TheFileIsChanged = 1;
        }

        /// <summary>Drops the edited layout of the selected story.</summary>
        private void ResetStory()
        {
            if (_pier == null || _story == null) return;
            // RefreshAll rewrites cells in place instead of rebuilding rows, so the selected story
            // row stays selected.
            SwModel.ClearEdit(_pier, _story);
            RefreshAll();
        }

        /// <summary>Drops the edited layout of every story of the pier.</summary>
        private void ResetPier()
        {
            if (_pier == null) return;
            // Clears the edits of every story of the current pier, then refreshes once.
            foreach (SwStoryRecord s in _pier.Stories) SwModel.ClearEdit(_pier, s);
            RefreshAll();
        }

        /// <summary>Copy this story's layout to every story of the pier.</summary>
        private void CopyToAll()
        {
            // Needs a selected story with a provided layout to copy.
            if (_pier == null || _story == null || _story.Provided == null) return;
            // Each target story gets its own clone, so a later edit to one story cannot change
            // another.
            foreach (SwStoryRecord st in _pier.Stories) if (st != _story) SwModel.SetEdit(_pier, st, SwModel.Clone(_story.Provided));
            // The source story is also re-registered through SetEdit with a clone of its own
            // layout.
            SwModel.SetEdit(_pier, _story, SwModel.Clone(_story.Provided));
            Myglobals.TheFileIsChanged = 1;
            RefreshAll();
        }

        private void SaveReport()
        {
            // Writes the text from SwModel.Report() as UTF-8 to the chosen file; nothing happens
            // if the dialog is cancelled.
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Text report|*.txt", FileName = "ShearWallDesign.txt" })
                if (dlg.ShowDialog(this) == DialogResult.OK) System.IO.File.WriteAllText(dlg.FileName, SwModel.Report(), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Exports the bar schedule of every pier, not only the selected one, as comma-separated
        /// text. Stories without quantities are skipped.
        /// </summary>
        private void SaveCsv()
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "CSV|*.csv", FileName = "ShearWallBarSchedule.csv" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                System.Text.StringBuilder csv = new System.Text.StringBuilder();
                csv.AppendLine("Pier,Story,Mark,Dia_mm,Count,Length_mm,Weight_kg,Description,Shape");
                foreach (SwPierRecord p in SwModel.Piers)
                    foreach (SwStoryRecord s in p.Stories)
                        if (s.Qty != null)
                            foreach (SwBarItem b in s.Qty.Items)
                                csv.AppendLine(string.Join(",", new[] { p.Name, s.Name, b.Mark, b.Dia.ToString(System.Globalization.CultureInfo.InvariantCulture), b.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                                                        b.Length.ToString("0", System.Globalization.CultureInfo.InvariantCulture), b.Weight.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture),
                                                                        "\"" + b.Desc + "\"", "\"" + b.Shape + "\"" }));
                System.IO.File.WriteAllText(dlg.FileName, csv.ToString(), System.Text.Encoding.UTF8);
            }
        }

        // ------------------------------------------------------------------ grids

        private void FillPiers()
        {
            // Rebuilds the pier grid from SwModel.Piers and re-selects the previous pier by name,
            // falling back to row 0 when it is gone. For example, with P1, P2, P3 and P2 selected
            // before a re-run, sel becomes 1 again.
            _loading = true;
            try
            {
                string cur = _pier != null ? _pier.Name : null;
                _piers.Rows.Clear();
                foreach (SwPierRecord p in SwModel.Piers)
                {
                    double vol = p.ConcreteM3;
                    // Steel per cubic metre shows 0 when the concrete volume is 0, avoiding a
                    // division by zero.
                    _piers.Rows.Add(p.Name, p.LwMm.ToString("0"), p.TMm.ToString("0"), p.Fc.ToString("0.#"), p.SteelKg.ToString("0"),
                                    (vol > 0 ? p.SteelKg / vol : 0).ToString("0.0"), p.MaxDc.ToString("0.000"), p.Status);
                }
                int sel = 0;
                // If two piers share a name, the last match wins.
                for (int i = 0; i < SwModel.Piers.Count; i++) if (SwModel.Piers[i].Name == cur) sel = i;
                if (_piers.Rows.Count > 0) { _piers.ClearSelection(); _piers.Rows[sel].Selected = true; }
                // _pier is set here while the SelectionChanged handler is muted, then FillStories
                // runs after _loading is cleared.
                _pier = SwModel.Piers.Count > 0 ? SwModel.Piers[sel] : null;
            }
            finally { _loading = false; }
            FillStories();
        }

        /// <summary>
        /// Maps the selected row straight to SwModel.Piers by index and clears the story so the
        /// first story is shown.
        /// </summary>
        private void SelectPierFromGrid()
        {
            if (_piers.SelectedRows.Count == 0) return;
            int r = _piers.SelectedRows[0].Index;
            _pier = (r >= 0 && r < SwModel.Piers.Count) ? SwModel.Piers[r] : null;
            _story = null;
            FillStories();
        }

        /// <summary>
        /// Maps the selected story row to _pier.Stories by index; only the side panels are
        /// refreshed.
        /// </summary>
        private void SelectStoryFromGrid()
        {
            if (_pier == null || _grid.SelectedRows.Count == 0) return;
            int r = _grid.SelectedRows[0].Index;
            _story = (r >= 0 && r < _pier.Stories.Count) ? _pier.Stories[r] : null;
            FillSide();
        }

        /// <summary>
        /// Invariant-culture number formatting used for all grid and drawing text; default format
        /// "0" gives whole numbers.
        /// </summary>
        private static string N(double v, string f = "0") { return v.ToString(f, System.Globalization.CultureInfo.InvariantCulture); }

        /// <summary>
        /// Rebuilds the story grid and the 3D story filter for _pier. It tries to keep the same
        /// story; IndexOf returns -1 for a story from another pier, and Math.Max turns that into
        /// row 0. The filter gets "All stories" at index 0, so story i sits at index i + 1.
        /// </summary>
        private void FillStories()
        {
            _loading = true;
            try
            {
                int sel = _story != null && _pier != null ? Math.Max(0, _pier.Stories.IndexOf(_story)) : 0;
                _grid.Rows.Clear();
                _storyView.Items.Clear(); _storyView.Items.Add("All stories");
                if (_pier != null)
                {
                    foreach (SwStoryRecord s in _pier.Stories)
                    {
                        // Adds a row with one empty cell per column, then FillRow fills it.
                        _grid.Rows.Add(new object[_grid.Columns.Count]);
                        FillRow(_grid.Rows[_grid.Rows.Count - 1], s);
                        _storyView.Items.Add(s.Name);
                    }
                    if (_grid.Rows.Count > 0)
                    {
                        _grid.ClearSelection();
                        // The selection index is clamped to the last row in case the pier now has
                        // fewer stories.
                        _grid.Rows[Math.Min(sel, _grid.Rows.Count - 1)].Selected = true;
                        _story = _pier.Stories[Math.Min(sel, _pier.Stories.Count - 1)];
                    }
                }
                // Setting index 0 while _loading is true skips the filter handler; FillSide calls
                // Refresh3D itself.
                _storyView.SelectedIndex = 0;
            }
            finally { _loading = false; }
            FillSide();
        }

        /// <summary>
        /// Writes one story into a row. A story lacking a provided layout, result or geometry shows
        /// only its name and "no demand" in the status column. Provided ratios are curtains × bar
        /// area / (thickness × spacing); for example, two curtains of a 113 mm² bar at 200 mm in a
        /// 200 mm wall give 2·113/(200·200) ≈ 0.0057.
        /// </summary>
        private void FillRow(DataGridViewRow row, SwStoryRecord r)
        {
            SwProvided sp = r.Provided; SwStoryResult res = r.Result;
            if (sp == null || res == null || r.Geo == null) { row.Cells[0].Value = r.Name; row.Cells[24].Value = "no demand"; return; }
            double barA = SwProvided.BarArea(sp.DiaV), barH = SwProvided.BarArea(sp.DiaH);
            double rhoV = sp.Curtains * barA / (r.Geo.T * sp.SpV), rhoH = sp.Curtains * barH / (r.Geo.T * sp.SpH);
            double asBe = sp.BeBars * SwProvided.BarArea(sp.BeDia);
            // Values follow the 25 column positions; edited stories get " *" after the name, and
            // diameters use the same integer text as the combo items.
            object[] vals = { r.Name + (r.Edited ? " *" : ""), N(r.ZLo, "0.00") + " - " + N(r.ZHi, "0.00"), sp.Curtains, N(sp.DiaV, "0"), N(sp.SpV, "0"),
                             N(sp.DiaH, "0"), N(sp.SpH, "0"), N(sp.BeLen, "0"), sp.BeBars, N(sp.BeDia, "0"),
                             N(sp.TieDia, "0"), N(sp.TieSp, "0"), sp.TieLegsAlong, N(sp.Cover, "0"),
                             N(res.RhoVReq, "0.0000"), N(rhoV, "0.0000"), N(res.RhoHReq, "0.0000"), N(rhoH, "0.0000"), N(res.BeAsReq, "0"),
                             N(asBe, "0"), N(res.DcPm, "0.000"), N(res.DcShear, "0.000"),
                             res.GovPm, res.GovShear, r.Status };
            // Bounded by both lengths, so a shorter row cannot cause an index error.
            for (int i = 0; i < vals.Length && i < row.Cells.Count; i++) row.Cells[i].Value = vals[i];
        }

        /// <summary>
        /// Updates existing cells without clearing rows, so selection and scroll position survive
        /// an edit. In the pier grid only mass, kg/m3, max D/C and status are rewritten, because an
        /// edit changes steel but not geometry.
        /// </summary>
        private void RefreshRows()
        {
            if (_pier == null) return;
            _loading = true;
            try
            {
                for (int i = 0; i < _pier.Stories.Count && i < _grid.Rows.Count; i++) FillRow(_grid.Rows[i], _pier.Stories[i]);
                for (int i = 0; i < SwModel.Piers.Count && i < _piers.Rows.Count; i++)
                {
                    SwPierRecord p = SwModel.Piers[i];
                    double vol = p.ConcreteM3;
                    _piers.Rows[i].Cells[4].Value = p.SteelKg.ToString("0");
                    _piers.Rows[i].Cells[5].Value = (vol > 0 ? p.SteelKg / vol : 0).ToString("0.0");
                    _piers.Rows[i].Cells[6].Value = p.MaxDc.ToString("0.000");
                    _piers.Rows[i].Cells[7].Value = p.Status;
                }
            }
            finally { _loading = false; }
        }

        private void RefreshAll() { RefreshRows(); FillSide(); }

        /// <summary>
        /// Sends the pier to the GL view with 0 when "All stories" is chosen; otherwise it sends
        /// the Story value of record SelectedIndex - 1.
        /// </summary>
        private void Refresh3D()
        {
            if (_gl == null) return;
            _gl.SetData(_pier, (_pier != null && _storyView.SelectedIndex > 0 && _storyView.SelectedIndex - 1 < _pier.Stories.Count)
                               ? _pier.Stories[_storyView.SelectedIndex - 1].Story : 0);
        }

        /// <summary>
        /// Rebuilds the bar schedule, the notes text and the summary strip from _pier, then
        /// refreshes the 3D view and repaints both drawings. Steel and concrete totals count only
        /// stories that have quantities.
        /// </summary>
        private void FillSide()
        {
            _sched.Rows.Clear();
            double steel = 0, conc = 0;
            if (_pier != null)
                foreach (SwStoryRecord s in _pier.Stories)
                {
                    if (s.Qty == null) continue;
                    steel += s.Qty.Steel; conc += s.Qty.Concrete;
                    foreach (SwBarItem b in s.Qty.Items)
                        _sched.Rows.Add(s.Name, b.Mark, b.Dia, b.Count, N(b.Length), N(SwBarItem.UnitMass(b.Dia), "0.000"), N(b.Weight, "0.0"), b.Desc, b.Shape);
                }
            // The TOTAL row repeats the totals and the steel mass per cubic metre, which is 0 when
            // there is no concrete.
            if (_pier != null) _sched.Rows.Add("TOTAL", "", "", "", "", "", N(steel, "0.0"), "concrete " + N(conc, "0.000") + " m3", N(conc > 0 ? steel / conc : 0, "0.0") + " kg/m3");

            System.Text.StringBuilder nb = new System.Text.StringBuilder();
            if (_pier != null)
            {
                nb.AppendLine("Pier " + _pier.Name + ": " + _pier.Source);
                foreach (string m in _pier.Notes) nb.AppendLine("  " + m);
                foreach (SwStoryRecord s in _pier.Stories)
                {
                    if (s.Result == null) continue;
                    nb.AppendLine();
                    // Forces are stored in N and shown in kN (÷1000), and moments are stored in
                    // N·mm and shown in kN·m (÷1e6); the peak stress is also given as a multiple
                    // of f'c.
                    nb.AppendLine(s.Name + "  (" + s.Status + (s.Edited ? ", edited" : "") + ")   Vu,max " + N(s.Result.VuMax / 1000, "0.0") + " kN  (Pu " + N(s.Result.PuAtVu / 1000, "0") + " kN, Mu " + N(s.Result.MuAtVu / 1e6, "0") + " kN.m)   max extreme-fibre stress " + N(s.Result.StressMax, "0.00") + " MPa = " + N(s.Result.StressMax / _pier.Fc, "0.00") + " f'c");
                    nb.AppendLine("  phi*Vn = " + N(s.Result.PhiVn / 1000, "0") + " kN, Vc = " + N(s.Result.Vc / 1000, "0") + " kN, Vn,max = " + N(s.Result.VnMax / 1000, "0") + " kN;  lap Class B: vertical " + N(s.Qty != null ? s.Qty.LapV : 0, "0") + " mm, boundary " + N(s.Qty != null ? s.Qty.LapBe : 0, "0") + " mm; ldh (horizontal) " + N(s.Qty != null ? s.Qty.Ldh : 0, "0") + " mm; hook ext. " + N(s.Qty != null ? s.Qty.HookH : 0, "0") + " mm");
                    // Tie requirements are listed only for stories whose tie check applies.
                    if (s.Tie != null && s.Tie.Applies) nb.AppendLine("  ties: Ash/s req (legs // thickness) " + N(s.Tie.AshSReqLen, "0.000") + " prov " + N(s.Tie.AshSProvLen, "0.000") + "; (legs // length) req " + N(s.Tie.AshSReqThk, "0.000") + " prov " + N(s.Tie.AshSProvThk, "0.000") + " mm2/mm; max spacing " + N(s.Tie.SpMax, "0") + " mm; hx " + N(s.Tie.Hx, "0") + " mm");
                    foreach (string w in s.Warnings) nb.AppendLine("  ! " + w);
                }
            }
            // This replaces whatever the notes tab held before, including any run log.
            _notes.Text = nb.ToString();
            _summary.Text = _pier == null ? "Press 'Run design' (set the load cases first). Analysis must have been run."
                : string.Format(System.Globalization.CultureInfo.InvariantCulture, " Pier {0}: steel {1:0} kg, concrete {2:0.00} m3, {3:0.0} kg/m3, status {4}.   Edit the blue cells of the story table: D/C, status and the 3D bars update instantly.", _pier.Name, steel, conc, conc > 0 ? steel / conc : 0, _pier.Status);

            Refresh3D();
            _detail.Invalidate(); _pm.Invalidate();
        }

        /// <summary>
        /// Applies one edited cell to a copy of the story's provided layout, then stores it with
        /// SwModel.SetEdit so the model recomputes that story. Empty, non-numeric or negative input
        /// is rejected, and RefreshRows puts the previous values back.
        /// </summary>
        private void GridEdited(object sender, DataGridViewCellEventArgs e)
        {
            if (_loading || _pier == null || e.RowIndex < 0 || e.RowIndex >= _pier.Stories.Count) return;
            SwStoryRecord s = _pier.Stories[e.RowIndex];
            if (s.Provided == null) return;
            // The clone keeps the stored layout unchanged until SetEdit accepts the new one.
            SwProvided pr = SwModel.Clone(s.Provided);
            string txt = Convert.ToString(_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, System.Globalization.CultureInfo.InvariantCulture);
            double v;
            if (!double.TryParse(txt, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) || v < 0) { RefreshRows(); return; }
            switch (e.ColumnIndex)
            {
                // Curtains are truncated and clamped to 1 or 2; e.g. 3 becomes 2 and 0 becomes 1.
                case 2:  pr.Curtains = Math.Max(1, Math.Min(2, (int)v)); break;
                case 3:  pr.DiaV = v; break;
                // Spacings are kept at 1 mm or more, because FillRow divides by them.
                case 4:  pr.SpV = Math.Max(v, 1); break;
                case 5:  pr.DiaH = v; break;
                case 6:  pr.SpH = Math.Max(v, 1); break;
                case 7:  pr.BeLen = v; break;
                case 8:  pr.BeBars = (int)v; break;
                case 9:  pr.BeDia = v; break;
                case 10: pr.TieDia = v; break;
                case 11: pr.TieSp = Math.Max(v, 1); break;
                // At least two tie legs, the two sides of the hoop.
                case 12: pr.TieLegsAlong = Math.Max(2, (int)v); break;
                case 13: pr.Cover = v; break;
            }
            // Adding boundary bars without a length gives a default length of the wall thickness,
            // but at least 200 mm; e.g. t = 250 gives 250, t = 150 gives 200.
            if (pr.BeBars > 0 && pr.BeLen <= 0) pr.BeLen = Math.Max(_pier.TMm, 200);
            // No boundary bars means no boundary zone length.
            if (pr.BeBars == 0) pr.BeLen = 0;
            SwModel.SetEdit(_pier, s, pr);
            Myglobals.TheFileIsChanged = 1;
            // Keeps the edited story selected so the side panels and drawings show it.
            _story = s;
            RefreshAll();
        }

        /// <summary>
        /// Shared by both grids. It colours only the status and D/C columns, using the row's status
        /// text read from a fixed cell: 7 in the pier grid and 24 in the story grid. Only the exact
        /// texts FAIL, WARN and OK get a colour.
        /// </summary>
        private void FormatStatus(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView g = (DataGridView)sender;
            if (e.RowIndex < 0) return;
            string h = g.Columns[e.ColumnIndex].HeaderText;
            if (h != "Status" && h != "D/C P-M" && h != "D/C V" && h != "max D/C") return;
            string st = null;
            if (g == _piers) st = Convert.ToString(g.Rows[e.RowIndex].Cells[7].Value);
            else if (g == _grid) st = Convert.ToString(g.Rows[e.RowIndex].Cells[24].Value);
            if (st == "FAIL") { e.CellStyle.BackColor = Color.FromArgb(235, 120, 110); e.CellStyle.ForeColor = Color.Black; }
            else if (st == "WARN") { e.CellStyle.BackColor = Color.FromArgb(250, 215, 120); e.CellStyle.ForeColor = Color.Black; }
            else if (st == "OK") { e.CellStyle.BackColor = Color.FromArgb(170, 225, 170); e.CellStyle.ForeColor = Color.Black; }
            if (g == _grid && e.ColumnIndex >= 2 && e.ColumnIndex <= 13 && h != "Status") e.CellStyle.ForeColor = Color.FromArgb(0, 70, 170);
        }

        // ------------------------------------------------------------------ detail drawing

        private void PaintDetail(Graphics g, Rectangle rc)
        {
            // Draws the elevation in the left 55% and the section of the selected story on the
            // right. Only stories with both a layout and geometry are drawn.
            g.Clear(Color.White);
            if (_pier == null || _pier.LwMm <= 0) { g.DrawString("No pier.", Font, Brushes.Gray, 10, 10); return; }
            List<SwStoryRecord> all = _pier.Stories.FindAll(delegate (SwStoryRecord x) { return x.Provided != null && x.Geo != null; });
            if (all.Count == 0) return;
            int leftW = rc.Width * 55 / 100;             // elevation pane
            // The vertical range runs from the first drawable story's bottom level to the last
            // one's top level, in metres.
            double zMin = all[0].ZLo, zMax = all[all.Count - 1].ZHi;
            double lw = _pier.LwMm / 1000.0;
            float margin = 50;
            // Pixels per metre is the smaller of the width fit and the height fit. For example, a
            // 600 px pane with a 6 m wall gives (600 − 100 − 60)/6 ≈ 73, while 700 px over 30 m
            // gives 20, so 20 is used.
            float sc = (float)Math.Min((leftW - 2 * margin - 60) / lw, (rc.Height - 2 * margin) / (zMax - zMin));
            float x0 = margin + 40, yBase = rc.Height - margin;
            // Maps a level in metres to a screen y that grows upward from the bottom margin.
            Func<double, float> vy = delegate (double z) { return yBase - (float)((z - zMin) * sc); };

            // elevation
            g.DrawString("ELEVATION  " + _pier.Name + "   (Lw " + N(_pier.LwMm, "0") + " x t " + N(_pier.TMm, "0") + " mm)", new Font(Font, FontStyle.Bold), Brushes.Black, 10, 8);
            using (Pen wall = new Pen(Color.Black, 1.5f), bars = new Pen(Color.FromArgb(120, 120, 120)), be = new Pen(Color.FromArgb(40, 90, 210), 2.2f),
                   horiz = new Pen(Color.FromArgb(225, 140, 30)), hoop = new Pen(Color.FromArgb(200, 40, 40)), lap = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
            {
                foreach (SwStoryRecord s in all)
                {
                    float yT = vy(s.ZHi), yB = vy(s.ZLo);
                    SwProvided sp = s.Provided; SwGeometry geo = s.Geo;
                    g.DrawRectangle(wall, x0, yT, (float)(lw * sc), yB - yT);
                    foreach (double y in SwSteel.DistributedY(geo, sp))
                    {
                        // Bar positions come in mm along the wall and are turned into metres
                        // before scaling.
                        float px = x0 + (float)(y / 1000.0 * sc); g.DrawLine(bars, px, yT + 2, px, yB - 2);
                    }
                    if (sp.BeBars > 0 && sp.BeLen > 0)
                    {
                        foreach (double y in SwSteel.BoundaryY(geo, sp))
                        {
                            // Boundary bars are mirrored: y from the left end and Lw − y from the
                            // right end.
                            float p1 = x0 + (float)(y / 1000.0 * sc), q2 = x0 + (float)((geo.Lw - y) / 1000.0 * sc);
                            g.DrawLine(be, p1, yT + 2, p1, yB - 2); g.DrawLine(be, q2, yT + 2, q2, yB - 2);
                        }
                        float beW = (float)(sp.BeLen / 1000.0 * sc);
                        // Dashed lines mark the inner edge of each boundary zone.
                        g.DrawLine(lap, x0 + beW, yT, x0 + beW, yB); g.DrawLine(lap, x0 + (float)(lw * sc) - beW, yT, x0 + (float)(lw * sc) - beW, yB);
                        // Hoops start one cover above the story bottom and step by the tie
                        // spacing, stopping 10 mm below the top.
                        for (double z = s.ZLo + sp.Cover / 1000.0; z < s.ZHi - 0.01; z += sp.TieSp / 1000.0)
                        {
                            float py = vy(z);
                            g.DrawLine(hoop, x0 + 1, py, x0 + beW, py); g.DrawLine(hoop, x0 + (float)(lw * sc) - beW, py, x0 + (float)(lw * sc) - 1, py);
                        }
                    }
                    float sph = (float)(sp.SpH / 1000.0 * sc);
                    // Horizontal bars are drawn only when their spacing is at least 3 px; closer
                    // lines would fill the band solid. Between boundary zones they stop at the
                    // zone edges, otherwise 2 px from the wall ends.
                    if (sph >= 3)
                    {
                        for (double z = s.ZLo + sp.Cover / 1000.0; z < s.ZHi - 0.01; z += sp.SpH / 1000.0)
                        {
                            float py = vy(z);
                            g.DrawLine(horiz, x0 + (sp.BeBars > 0 ? (float)(sp.BeLen / 1000.0 * sc) : 2), py, x0 + (float)(lw * sc) - (sp.BeBars > 0 ? (float)(sp.BeLen / 1000.0 * sc) : 2), py);
                        }
                    }
                    // For every story except the top one, a dash-dot line marks where the vertical
                    // bars end above the floor, at the top level plus the web lap length.
                    if (!s.Top && s.Qty != null)
                    {
                        float ya = vy(s.ZHi + s.Qty.LapV / 1000.0);
                        using (Pen p = new Pen(Color.FromArgb(150, 0, 150)) { DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot })
                            g.DrawLine(p, x0 - 6, ya, x0 + (float)(lw * sc) + 6, ya);
                    }
                    string lbl = s.Name + "   " + sp.Curtains + "x V O" + N(sp.DiaV, "0") + "@" + N(sp.SpV, "0") + "  H O" + N(sp.DiaH, "0") + "@" + N(sp.SpH, "0")
                               + (sp.BeBars > 0 ? "   BE " + sp.BeBars + "O" + N(sp.BeDia, "0") + " L=" + N(sp.BeLen, "0") + "  ties O" + N(sp.TieDia, "0") + "@" + N(sp.TieSp, "0") : "")
                               + "   D/C " + (s.Result != null ? N(Math.Max(s.Result.DcPm, s.Result.DcShear), "0.00") : "-");
                    // The label shows the larger of the P-M and shear ratios, in red for failing
                    // stories.
                    g.DrawString(lbl, Font, s.Status == "FAIL" ? Brushes.Firebrick : Brushes.Black, x0 + (float)(lw * sc) + 10, (yT + yB) / 2 - 8);
                    g.DrawString(N(s.ZHi, "0.00"), Font, Brushes.Gray, 4, yT - 8);
                }
                g.DrawString(N(zMin, "0.00"), Font, Brushes.Gray, 4, vy(zMin) - 8);
                g.DrawString("purple dash-dot = Class B splice top (25.5.2.1)", Font, Brushes.Purple, 10, rc.Height - 22);
            }

            // section at the selected story
            SwStoryRecord sec = _story != null && _story.Provided != null && _story.Geo != null ? _story : all[0];
            SwProvided p2 = sec.Provided; SwGeometry g2 = sec.Geo;
            float sx = leftW + 30, sw = rc.Width - leftW - 60;
            g.DrawString("SECTION  " + sec.Name, new Font(Font, FontStyle.Bold), Brushes.Black, sx, 8);
            // Pixels per mm: the wall length must fit the pane width and the thickness must fit
            // 55% of the height; a floor of 0.01 keeps a very large section from collapsing to
            // nothing.
            float scale = Math.Min(sw / (float)g2.Lw, rc.Height * 0.55f / (float)g2.T);
            scale = Math.Max(scale, 0.01f);
            // Screen y of the section's centre line.
            float cy = 90 + (float)(g2.T * scale) / 2;
            using (Pen wp = new Pen(Color.Black, 1.5f))
            {
                g.DrawRectangle(wp, sx, cy - (float)(g2.T * scale) / 2, (float)(g2.Lw * scale), (float)(g2.T * scale));
                float cov = (float)(p2.Cover * scale);
                using (Pen cvp = new Pen(Color.LightGray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
                    g.DrawRectangle(cvp, sx + cov, cy - (float)(g2.T * scale) / 2 + cov, (float)(g2.Lw * scale) - 2 * cov, (float)(g2.T * scale) - 2 * cov);
                // Vertical bars sit inside the horizontal bars, or inside the hoops if those are
                // larger and boundary bars exist. For example, t = 200, cover 40, horizontal 10
                // and vertical 12 give 100 − 40 − 10 − 6 = 44 mm from the centre line.
                double outerBar = p2.BeBars > 0 ? Math.Max(p2.TieDia, p2.DiaH) : p2.DiaH;
                float barX = (float)((g2.T / 2 - p2.Cover - outerBar - p2.DiaV / 2.0) * scale);
                float barY = (float)((g2.T / 2 - p2.Cover - outerBar - p2.BeDia / 2.0) * scale);

                // horizontal bars
                using (Pen hp2 = new Pen(Color.FromArgb(225, 140, 30), Math.Max(1.5f, (float)(p2.DiaH * scale))))
                {
                    // Horizontal bar centres lie cover plus half a bar in from each face; one
                    // curtain is drawn on the centre line.
                    float faceOut = (float)((g2.T / 2 - p2.Cover - p2.DiaH / 2.0) * scale);
                    if (p2.Curtains == 1) g.DrawLine(hp2, sx + cov, cy, sx + (float)(g2.Lw * scale) - cov, cy);
                    else
                    {
                        g.DrawLine(hp2, sx + cov, cy - faceOut, sx + (float)(g2.Lw * scale) - cov, cy - faceOut);
                        g.DrawLine(hp2, sx + cov, cy + faceOut, sx + (float)(g2.Lw * scale) - cov, cy + faceOut);
                    }
                }
                // web vertical bars in section (dots)
                foreach (double y in SwSteel.DistributedY(g2, p2))
                {
                    float px = sx + (float)(y * scale);
                    float rBar = Math.Max(2, (float)(p2.DiaV * scale / 2));
                    for (int c = 0; c < p2.Curtains; c++)
                    {
                        // Curtain 0 is drawn above the centre line and curtain 1 below it.
                        float py = p2.Curtains == 1 ? cy : cy + (c == 0 ? -barX : barX);
                        g.FillEllipse(Brushes.DimGray, px - rBar, py - rBar, 2 * rBar, 2 * rBar);
                    }
                }
                // boundary: bars, hoops and cross-ties
                if (p2.BeBars > 0 && p2.BeLen > 0)
                {
                    // The number of bar layers is clamped to 1 or 2 whatever the curtain count
                    // holds.
                    int nC = Math.Max(1, Math.Min(p2.Curtains, 2));
                    float rb = Math.Max(2.5f, (float)(p2.BeDia * scale / 2));
                    foreach (double y in SwSteel.BoundaryY(g2, p2))
                    {
                        for (int side = 0; side < 2; side++)
                        {
                            float px = sx + (float)(((side == 0 ? y : g2.Lw - y)) * scale);
                            for (int c = 0; c < nC; c++)
                            {
                                float py = nC == 1 ? cy : cy + (c == 0 ? -barY : barY);
                                g.FillEllipse(Brushes.RoyalBlue, px - rb, py - rb, 2 * rb, 2 * rb);
                            }
                        }
                    }
                    // Offset of the hoop centreline from the faces: cover plus half the tie
                    // diameter.
                    float hoopOut = (float)((p2.Cover + p2.TieDia / 2.0) * scale);
                    using (Pen hp2 = new Pen(Color.FromArgb(200, 40, 40), Math.Max(1.5f, (float)(p2.TieDia * scale))))
                    {
                        float x1 = sx + hoopOut, yT = cy - (float)(g2.T * scale) / 2 + hoopOut, h2 = (float)(g2.T * scale) - 2 * hoopOut;
                        g.DrawRectangle(hp2, x1, yT, (float)(p2.BeLen * scale) - hoopOut, h2);                     // left boundary hoop outline
                        g.DrawRectangle(hp2, sx + (float)(g2.Lw * scale) - (float)(p2.BeLen * scale), yT, (float)(p2.BeLen * scale) - hoopOut, h2); // right boundary hoop outline
                        // The two hoop sides already count as legs, so legs − 2 cross-ties are
                        // spread evenly over the hoop span. For example, 4 legs with BeLen 500,
                        // cover 40 and tie 10 give a span of 450 and ties at 150 and 300 mm.
                        int terminalDrawn = Math.Max(0, p2.TieLegsAlong - 2);
                        double span = p2.BeLen - p2.Cover - p2.TieDia;
                        using (Pen cp = new Pen(Color.FromArgb(200, 40, 160), hp2.Width))
                            for (int i = 1; i <= terminalDrawn; i++)
                            {
                                float cx1 = sx + hoopOut + (float)(span * i / (terminalDrawn + 1) * scale);
                                g.DrawLine(cp, cx1, yT, cx1, yT + h2);
                                float cx2 = sx + (float)(g2.Lw * scale) - hoopOut - (float)(span * i / (terminalDrawn + 1) * scale);
                                g.DrawLine(cp, cx2, yT, cx2, yT + h2);
                            }
                    }
                }
            }
            // The text block starts 14 px below the section outline, one line every 18 px.
            float dy = cy + (float)(g2.T * scale) / 2 + 14;
            Font ft = Font;
            g.DrawString("Lw = " + N(g2.Lw, "0") + " mm, t = " + N(g2.T, "0") + " mm, cover " + N(p2.Cover, "0") + " mm", ft, Brushes.Black, sx, dy);
            dy += 18;
            // Maximum spacings come from SwCode for this length and thickness.
            g.DrawString("Web: " + p2.Curtains + " curtain(s), vertical O" + N(p2.DiaV, "0") + " @ " + N(p2.SpV, "0") + " (max " + N(SwCode.MaxSpacingVertical(g2.Lw, g2.T), "0") + ", 11.7.2.1), horizontal O" + N(p2.DiaH, "0") + " @ " + N(p2.SpH, "0") + " (max " + N(SwCode.MaxSpacingHorizontal(g2.Lw, g2.T), "0") + ", 11.7.3.1)", ft, Brushes.Black, sx, dy);
            dy += 18;
            if (p2.BeBars > 0)
            {
                g.DrawString("Boundary: 2 x " + p2.BeBars + " O" + N(p2.BeDia, "0") + ", length " + N(p2.BeLen, "0") + " mm; hoops O" + N(p2.TieDia, "0") + " @ " + N(p2.TieSp, "0") + ", " + p2.TieLegsAlong + " legs // thickness", ft, Brushes.Black, sx, dy);
                dy += 18;
            }
            if (sec.Qty != null)
            {
                g.DrawString("Class B lap: web bars " + N(sec.Qty.LapV, "0") + " mm" + (sec.Qty.LapBe > 0 ? ", boundary bars " + N(sec.Qty.LapBe, "0") + " mm" : "") + " (25.5.2.1); splice at the floor above.", ft, Brushes.Black, sx, dy);
                dy += 18;
                g.DrawString("Horizontal bars: 90 deg hook, extension 12 db = " + N(sec.Qty.HookH, "0") + " mm (25.3.1), ldh = " + N(sec.Qty.Ldh, "0") + " mm (25.4.3.1)", ft, Brushes.Black, sx, dy);
                dy += 18;
                g.DrawString("Steel " + N(sec.Qty.Steel, "0.0") + " kg / concrete " + N(sec.Qty.Concrete, "0.00") + " m3 = " + N(sec.Qty.KgPerM3, "0.0") + " kg/m3", ft, Brushes.Black, sx, dy);
            }
        }

        // ------------------------------------------------------------------ P-M drawing

        private void PaintPm(Graphics g, Rectangle rc)
        {
            // Builds the φ-reduced interaction surface for the selected story's actual bars and
            // plots each demand against it, with moment across and axial load up. Nothing is
            // plotted unless a story with a layout and geometry is selected.
            g.Clear(Color.White);
            if (_pier == null || _story == null || _story.Provided == null || _story.Geo == null) { g.DrawString("Select a pier and a story.", Font, Brushes.Gray, 10, 10); return; }
            SwStoryRecord s = _story;
            SwGeometry geo = s.Geo; SwMaterial mat = _pier.Material();
            List<SwBar> bars = SwSteel.Actual(geo, s.Provided);
            SwInteraction ia = SwPM.Build(geo, mat, SwModel.Prefs, bars);
            // The axial range starts from the reduced tension and compression capacities; the
            // moment range is the largest absolute moment on the surface. Both are widened to
            // include every demand, with 10% and 8% margins, and the bottom is set to 0 when
            // nothing is below zero.
            double pMin = ia.PhiPtMax / 1000.0, pMax = ia.PhiPnMax / 1000.0, mMax = 0;
            foreach (double[] row in ia.Polygon) mMax = Math.Max(mMax, Math.Abs(row[1]) / 1e6);
            foreach (SwDemand d in s.Demands) { mMax = Math.Max(mMax, d.Mu / 1e6); pMax = Math.Max(pMax, d.Pu / 1000.0); pMin = Math.Min(pMin, d.Pu / 1000.0); }
            mMax *= 1.1; pMax *= 1.08; pMin = pMin < 0 ? pMin * 1.1 : 0;
            Rectangle pl = new Rectangle(70, 40, rc.Width - 110, rc.Height - 90);
            // Moment maps symmetrically, so −mMax is the left edge, 0 the centre and +mMax the
            // right edge; for example, a plot 800 px wide starting at x = 70 puts M = 0 at x =
            // 470.
            Func<double, float> X = delegate (double m) { return pl.Left + (float)((m + mMax) / (2 * mMax) * pl.Width); };
            // Larger compression is drawn higher, since screen y grows downward.
            Func<double, float> Y = delegate (double p) { return pl.Bottom - (float)((p - pMin) / (pMax - pMin) * pl.Height); };
            g.DrawString("P-M INTERACTION  " + _pier.Name + " / " + s.Name + "   phiPn,max = " + N(ia.PhiPnMax / 1000, "0") + " kN,  phiPt = " + N(ia.PhiPtMax / 1000, "0") + " kN   (ACI 318-19 22.2 strain compatibility, Table 21.2.2, caps 22.4.2.1 / 22.4.3.1)", new Font(Font, FontStyle.Bold), Brushes.Black, 10, 8);
            using (Pen axp = new Pen(Color.Gray))
            {
                g.DrawLine(axp, X(0), pl.Top, X(0), pl.Bottom); g.DrawLine(axp, pl.Left, Y(0), pl.Right, Y(0)); g.DrawRectangle(axp, pl);
            }
            List<PointF> poly = new List<PointF>();
            // Each surface row holds P in N at [0] and M in N·mm at [1], converted to kN and kN·m
            // for plotting.
            foreach (double[] row in ia.Polygon) poly.Add(new PointF(X(row[1] / 1e6), Y(row[0] / 1000.0)));
            // Filling needs at least three points.
            if (poly.Count > 2)
            {
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(40, 60, 140, 220))) g.FillPolygon(fill, poly.ToArray());
                using (Pen op = new Pen(Color.RoyalBlue, 2)) g.DrawPolygon(op, poly.ToArray());
            }
            // Each demand is drawn at +Mu and −Mu, coloured red when SwPM.Ratio exceeds 1.
            foreach (SwDemand d in s.Demands)
            {
                double ratio = SwPM.Ratio(ia, d.Pu, d.Mu);
                Brush b = ratio > 1 ? Brushes.Red : Brushes.DarkGreen;
                g.FillEllipse(b, X(d.Mu / 1e6) - 3, Y(d.Pu / 1000.0) - 3, 6, 6);
                g.FillEllipse(b, X(-d.Mu / 1e6) - 3, Y(d.Pu / 1000.0) - 3, 6, 6);
            }
            g.DrawString("M3 (kN.m)", Font, Brushes.Black, pl.Right - 70, Y(0) + 4);
            g.DrawString("Pu compression (kN)", Font, Brushes.Black, pl.Left + 4, pl.Top + 2);
            g.DrawString("tick: M = +/- " + N(mMax, "0"), Font, Brushes.Gray, pl.Left, pl.Bottom + 4);
            g.DrawString("Each dot is one demand (story-end / mesh-row section x load item): green inside, red outside the phi-reduced surface.  D/C (ray method) max = " + (s.Result != null ? N(s.Result.DcPm, "0.000") + " (" + s.Result.GovPm + ")" : "-"), Font, Brushes.Black, 10, rc.Height - 24);
        }
    }
}
