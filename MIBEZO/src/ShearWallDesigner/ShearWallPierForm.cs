using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO.ShearWallDesigner
{
// =============================================================================
//  CSI-style Shear Wall Pier Designer: one pier = one zoomable 3D view that
//  combines the elevation (piers + spandrels) with the plan (all wall piers of
//  this story) in the same viewport (no multi-view chart controls); below it a
//  wide ETABS rebar table whose blue cells are editable: the reinforcement
//  geometry (D, s, bars) and only those update the 3D bars, exactly like the
//  column designer.
// =============================================================================
public sealed class ShearWallPierForm : Form
{
    private readonly string _name;
    private SwPierRecord _pier;
    private SwGlView _gl;
    private bool _loading;
    private bool _userSplit;
    private bool _settingSplit;
    // Designer-originating model changes bypass the auto re-render below so the
    // open 3D view is not flooded with Bind().
    private bool _selfRaise;

    private static string T(string en, string ar, string ru) { return UiLang.T(en, ar, ru); }

    public string PierName { get { return _name; } }

    /// <summary>True once the zoomable 3D view has been created and is ready.</summary>
    public bool GlReady { get { return _gl != null && _gl.IsReady; } }

    private readonly Panel _glHost = new Panel();
    private readonly DataGridView _grid = new DataGridView();
    private readonly SplitContainer _split = new SplitContainer();
    private readonly Label _summary = new Label();
    private readonly ToolStripComboBox _storyView = new ToolStripComboBox();

    public ShearWallPierForm(string pierName)
    {
        _name = pierName ?? "";
        Text = _name + " - " + T("Wall", "جدار", "Стена");
        Width = 1300; Height = 850;
        StartPosition = FormStartPosition.CenterParent;
        Font = new Font("Segoe UI", 9f);
        Build();
        // The 3D view is created on Load, not in the constructor, because it needs the host panel
        // on a live form; every caller therefore checks _gl for null.
        Load += delegate {
            _gl = new SwGlView(_glHost);
            SwModel.RefreshItems();
            Bind(true);
            // Runs after Bind so the first layout already holds data; SizeChanged repeats it until
            // the user takes over.
            SetSplit80();        // ~80% view, ~20% table
        };
        // Once the user drags the splitter, resizes keep their position instead of snapping back
        // to 80%.
        SizeChanged += delegate { if (!_userSplit) SetSplit80(); };   // re-apply after layout changes
        // This static event holds a reference to the form until Dispose unsubscribes it.
        SwModel.Changed += OnModelChanged;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribing first stops a late model change from posting Bind to a form being torn
            // down.
            try { SwModel.Changed -= OnModelChanged; } catch { }
            try { if (_gl != null) _gl.Dispose(); } catch { }   // deterministic GL/GDI release
            _gl = null;
        }
        base.Dispose(disposing);
    }

    // ------------------------------------------------------------------ UI

    private void Build()
    {
        ToolStrip strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        strip.Items.Add(new ToolStripLabel(T("Show:", "عرض:", "Показать:")));
        _storyView.DropDownStyle = ComboBoxStyle.DropDownList;
        _storyView.Width = 130;
        _storyView.SelectedIndexChanged += delegate { if (!_loading) Refresh3D(); };
        strip.Items.Add(_storyView);
        strip.Items.Add(Check(T("Ties", "الكانات", "Хомуты"), delegate(bool on) { if (_gl != null) { _gl.ShowTies = on; _gl.Rebuild(); } }));
        strip.Items.Add(Check(T("Hooks", "الأكلاب", "Крюки"), delegate(bool on) { if (_gl != null) { _gl.ShowHooks = on; _gl.Rebuild(); } }));
        strip.Items.Add(Check(T("Concrete", "الخرسانة", "Бетон"), delegate(bool on) { if (_gl != null) { _gl.ShowConcrete = on; _gl.Rebuild(); } }));
        strip.Items.Add(new ToolStripSeparator());
        strip.Items.Add(Btn(T("Iso", "منظور", "Изометрия"), delegate { if (_gl != null) _gl.ViewIso(); }));
        strip.Items.Add(Btn(T("Elevation", "واجهة", "Фасад"), delegate { if (_gl != null) _gl.ViewElevation(); }));
        strip.Items.Add(Btn(T("Plan", "مسقط", "План"), delegate { if (_gl != null) _gl.ViewPlan(); }));
        strip.Items.Add(Btn(T("Fit", "ملاءمة", "Вписать"), delegate { if (_gl != null) _gl.Fit(); }));
        strip.Items.Add(new ToolStripSeparator());
        strip.Items.Add(Btn(T("All-piers designer", "مصمم كل الجدران", "Все стены"), delegate
        {
            try { MainForm m = MainForm.TryGetMainForm(); if (m != null) m.OpenShearWallDesignerTab(_name); } catch { }
        }));
        Controls.Add(strip);
        // The strip is docked Top and the split Fills the remainder; the split is
        // brought to the front and the strip sent to the back so the Fill panel
        // does not overlap the strip's band.
        _split.Dock = DockStyle.Fill;
        _split.Orientation = Orientation.Horizontal;
        _split.Panel1MinSize = 80;
        _split.Panel2MinSize = 40;
        Controls.Add(_split);
        _split.BringToFront();

        strip.SendToBack();

        _glHost.Dock = DockStyle.Fill;
        _split.Panel1.Controls.Add(_glHost);

        _summary.Dock = DockStyle.Top;
        _summary.Height = 22;
        _summary.TextAlign = ContentAlignment.MiddleLeft;
        _summary.BackColor = Color.FromArgb(235, 238, 242);

        _grid.Dock = DockStyle.Fill;
        _grid.AllowUserToAddRows = false;
        _grid.AllowUserToDeleteRows = false;
        _grid.RowHeadersVisible = false;
        _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        _grid.MultiSelect = false;
        _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
        _grid.BackgroundColor = Color.White;
        _grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        _grid.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.True;

        string[] heads = SwPierTable.Headers();
        for (int i = 0; i < heads.Length; i++)
        {
            DataGridViewColumn col;
            // These four columns hold bar diameters and offer only the standard sizes in Dias;
            // other text columns take free numbers.
            if (i == 4 || i == 6 || i == 9 || i == 11)
            {
                DataGridViewComboBoxColumn c = new DataGridViewComboBoxColumn();
                c.FlatStyle = FlatStyle.Flat;
                c.DisplayStyleForCurrentCellOnly = true;
                foreach (double d in Dias) c.Items.Add(d.ToString("0", CultureInfo.InvariantCulture));
                col = c;
            }
            else col = new DataGridViewTextBoxColumn();
            col.HeaderText = heads[i];
            col.Name = "c" + i;
            col.SortMode = DataGridViewColumnSortMode.NotSortable;
            // Columns 0 to 2 and 13 onward are results or labels; only 3 to 12 accept edits,
            // matching the blue colouring in FormatCell.
            col.ReadOnly = i < 3 || i > 12;
            _grid.Columns.Add(col);
        }
        _grid.CellEndEdit += GridEdited;
        _grid.CellFormatting += FormatCell;
        // Without this a combo value outside Dias would raise the grid's error dialog.
        _grid.DataError += delegate(object s, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
        _split.Panel2.Controls.Add(_grid);
        _split.Panel2.Controls.Add(_summary);
        _split.SplitterMoved += delegate {
            // Only mark as user-driven if WE are not resetting the position ourselves.
            if (!_settingSplit) _userSplit = true;
        };
    }

    private static ToolStripButton Btn(string t, EventHandler h)
    {
        ToolStripButton b = new ToolStripButton(t);
        b.DisplayStyle = ToolStripItemDisplayStyle.Text;
        b.Click += h;
        return b;
    }

    private static ToolStripButton Check(string t, Action<bool> on)
    {
        ToolStripButton b = new ToolStripButton(t);
        b.DisplayStyle = ToolStripItemDisplayStyle.Text;
        b.CheckOnClick = true;
        b.Checked = true;
        b.CheckedChanged += delegate { on(b.Checked); };
        return b;
    }

    /// <summary>Put the divider at the CSI-style 80% split: the zoomable 3D viewport
    /// occupies 80% of the window and the rebar table the bottom 20%.
    /// Only while the container is at least roughly laid out, so a tiny stub form is
    /// never ratio-split.</summary>
    private void SetSplit80()
    {
        // .SplitterDistance is the DISTANCE OF PANEL 1 FROM THE TOP — it is never the
        // panel-2 height. If the dialog is too small to honour 80% exactly, the value is
        // clamped so both panels respect their minimums.
        try
        {
            int h = _split.Height;
            // Below 200 px the form is still a stub; splitting now would pin a ratio to a size
            // that is about to change.
            if (h < 200) return;                                   // not yet laid out
            int d = (int)Math.Round(h * 0.8);                      // 80% viewport from the top
            // Clamp so both panels keep their minimums: with h = 300, 80% gives 240, but the cap
            // is 300 - 40 - SplitterWidth, so a 4 px splitter yields 256 and 240 stands; on a
            // shorter split the cap wins.
            d = Math.Max(_split.Panel1MinSize, Math.Min(h - _split.Panel2MinSize - _split.SplitterWidth, d));
            // Skipping an unchanged distance avoids a SplitterMoved round trip on every resize.
            if (d == _split.SplitterDistance) return;
            // Raised around our own assignment so SplitterMoved does not mistake it for a user
            // drag and freeze the 80% ratio.
            _settingSplit = true;
            try { _split.SplitterDistance = d; } finally { _settingSplit = false; }
        }
        catch { /* container not ready - leave the initial fit */ }
    }

    public double SplitRatio { get { return _split.Height > 0 ? (double)_split.SplitterDistance / _split.Height : 0; } }

    public int RowCount { get { return _grid.Rows.Count; } }
    /// <summary>Read-back of a rebar-table cell.</summary>
    public string CellText(int row, int col)
    {
        return Convert.ToString(_grid.Rows[row].Cells[col].Value, CultureInfo.InvariantCulture);
    }

    // a re-run / re-design / re-select anywhere refreshes the open view; changes made
    // by this designer itself are skipped.
    private void OnModelChanged()
    {
        // Skipped while loading or before the handle exists, since BeginInvoke needs a window
        // handle; the posted delegate rechecks IsDisposed because the form may close before it
        // runs.
        if (_selfRaise || _loading || IsDisposed || !IsHandleCreated) return;
        try { BeginInvoke(new Action(delegate { if (!IsDisposed) Bind(false); })); } catch { }
    }

    private void Bind(bool allowRun)
    {
        _pier = SwModel.FindPier(_name);
        // No result yet: run the silent design here on the first bind.
        string problem = null;
        // Only the first bind runs a design; model-change rebinds show the missing-result message
        // instead, so a failing run is not retried on every change.
        if (_pier == null && allowRun)
        {
            Cursor = Cursors.WaitCursor;
            try { SwModel.EnsureRun(_name); }
            catch (Exception ex) { SwModel.Log.Add("Silent design run failed: " + ex.Message); }
            finally { Cursor = Cursors.Default; }
            _pier = SwModel.FindPier(_name);
        }
        if (_pier == null)
            problem = string.Format(T("No design result for pier {0}. Run the analysis first, then open Design > Shear Wall Designer.", "لا توجد نتيجة تصميم للجدار {0}. شغّل التحليل أولاً ثم افتح التصميم > مصمم جدران القص.", "Нет результата расчёта для стены {0}. Сначала выполните анализ, затем откройте Расчёт > сдвиговые стены."), _name) +
                (SwModel.Log.Count > 0 ? "  (" + SwModel.Log[SwModel.Log.Count - 1] + ")" : "");
        FillAll(problem);
    }

    private void FillAll(string problem)
    {
        // _loading suppresses the combo's SelectedIndexChanged and grid edit handlers while items
        // and cells are rewritten; Refresh3D runs once afterwards.
        _loading = true;
        try
        {
            int keep = _storyView.SelectedIndex;
            _storyView.Items.Clear();
            _storyView.Items.Add(T("All stories", "كل الطوابق", "Все этажи"));
            if (_pier != null)
                foreach (SwStoryRecord s in _pier.Stories) _storyView.Items.Add(s.Name);
            // The old story choice is kept when it still exists after the list rebuild; otherwise
            // the view falls back to all stories at index 0.
            _storyView.SelectedIndex = keep > 0 && keep < _storyView.Items.Count ? keep : 0;
            FillRows();
        }
        finally { _loading = false; }
        UpdateSummary(problem);
        Refresh3D();
    }

    private void FillRows()
    {
        _grid.Rows.Clear();
        if (_pier == null) return;
        foreach (string[] r in SwPierTable.Rows(_pier))
        {
            _grid.Rows.Add(new object[_grid.Columns.Count]);
            SetRow(_grid.Rows[_grid.Rows.Count - 1], r);
        }
        // The last row is the combined pier row and is shown bold.
        if (_grid.Rows.Count > 0)
            _grid.Rows[_grid.Rows.Count - 1].DefaultCellStyle.Font = new Font(Font, FontStyle.Bold);
    }
    private static void SetRow(DataGridViewRow row, string[] cells)
    {
        for (int c = 0; c < cells.Length && c < row.Cells.Count; c++) row.Cells[c].Value = cells[c];
    }
    private void RefreshRows()
    {
        if (_pier == null) return;
        _loading = true;
        try
        {
            List<string[]> rows = SwPierTable.Rows(_pier);
            // Updates cells in place rather than rebuilding, so the current row and scroll
            // position survive an edit; extra rows on either side are ignored.
            for (int r = 0; r < rows.Count && r < _grid.Rows.Count; r++) SetRow(_grid.Rows[r], rows[r]);
        }
        finally { _loading = false; }
    }

    private void UpdateSummary(string problem)
    {
        if (_pier == null)
        {
            _summary.Text = " " + problem;
            return;
        }
        double conc = _pier.ConcreteM3;
        double steel = _pier.SteelKg;
        // A pier with zero concrete shows 0 kg/m3 rather than dividing by zero.
        _summary.Text = " " + string.Format(CultureInfo.InvariantCulture,
                T("Pier {0}: steel {1:0} kg, concrete {2:0.00} m3, {3:0.0} kg/m3, status {4}.   ",
                  "الجدار {0}: حديد {1:0} كجم، خرسانة {2:0.00} م3، {3:0.0} كجم/م3، الحالة {4}.   ",
                  "Стена {0}: сталь {1:0} кг, бетон {2:0.00} м3, {3:0.0} кг/м3, статус {4}.   "),
            _pier.Name, steel, conc, conc > 0 ? steel / conc : 0, _pier.Status) +
            T("Edit the blue cells: D/C, status and the 3D bars update instantly.",
              "عدّل الخانات الزرقاء: النسب والحالة والحديد ثلاثي الأبعاد تتحدث فوراً.",
              "Правьте синие ячейки: D/C, статус и 3D-арматура обновляются сразу.");
    }

    private void Refresh3D()
    {
        if (_gl == null || !_gl.IsReady) return;
        int storyOne = 0;
        int sel = _storyView.SelectedIndex;
        // Index 0 is "All stories", sent as story 0; other indexes map to the story one place
        // earlier.
        if (_pier != null && sel > 0 && sel - 1 < _pier.Stories.Count) storyOne = _pier.Stories[sel - 1].Story;
        _gl.SetData(_pier, storyOne);
    }

    // ----------------------------------------------------------- rebar edits

    private void GridEdited(object sender, DataGridViewCellEventArgs e)
    {
        if (_loading || _pier == null || e.RowIndex < 0) return;
        // Rows past the story list are the combined pier row, which has no story to edit.
        if (e.RowIndex >= _pier.Stories.Count) return;               // combined row
        SwStoryRecord story = _pier.Stories[e.RowIndex];
        string txt = Convert.ToString(_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value, CultureInfo.InvariantCulture);
        double v;
        // Unparsable or negative input is discarded by rewriting the row from the record, which
        // puts the previous value back in the cell.
        if (!double.TryParse(txt, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out v) || v < 0)
        { RefreshRows(); return; }
        if (!SwPierTable.ApplyEdit(_pier, story, e.ColumnIndex, v)) { RefreshRows(); return; }
        // Set only after ApplyEdit accepts the value, so a rejected edit never marks the project
        // changed.
        Myglobals.TheFileIsChanged = 1;
        RefreshRows();
        UpdateSummary(null);
        Refresh3D();
        // Our own edit is raised to other listeners but ignored by OnModelChanged here, since this
        // form already refreshed rows, summary and bars above.
        _selfRaise = true;
        try { SwModel.RaiseChanged(); } finally { _selfRaise = false; }
    }

    private void FormatCell(object sender, DataGridViewCellFormattingEventArgs e)
    {
        if (e.RowIndex < 0 || _pier == null) return;
        int c = e.ColumnIndex;
        if (e.RowIndex >= _pier.Stories.Count) return;               // combined PIER row: plain bold
        SwStoryRecord s = _pier.Stories[e.RowIndex];
        // Columns 14 to 17 are coloured by check: 14 compares the P-M ratio, 15 shear and 16
        // boundary-bar demand against provided area, each failing only above 1 plus a small
        // tolerance so a ratio of exactly 1.0 passes; 17 follows the status text.
        if (c == 17 || c == 14 || c == 15 || c == 16)
        {
            string v = s.Status;
            // Only column 17 keeps this status-based value; the others replace it with their own
            // ratio test.
            bool fail = v == "FAIL";
            if (c == 14) fail = s.Result != null && s.Result.DcPm > 1.0 + 1e-9;     // D/C pm crush
            else if (c == 15) fail = s.Result != null && s.Result.DcShear > 1.0 + 1e-9; // D/C shear
            else if (c == 16 && s.Provided != null && s.Result != null)             // boundary bars
                fail = SwPierTable.BoundaryRatio(s.Result.BeAsReq, s.Provided.BeBars * SwProvided.BarArea(s.Provided.BeDia)) > 1.0 + 1e-9;
            if (fail) { e.CellStyle.BackColor = Color.FromArgb(235, 120, 110); e.CellStyle.ForeColor = Color.Black; }
            // WARN: within limits but at a code capacity limit, distinguished from a full PASS.
            else if (c == 17 && v == "WARN") { e.CellStyle.BackColor = Color.FromArgb(250, 215, 120); e.CellStyle.ForeColor = Color.Black; }
            else if (v == "OK") { e.CellStyle.BackColor = Color.FromArgb(170, 225, 170); e.CellStyle.ForeColor = Color.Black; }
        }
        else if (c >= 3 && c <= 12) e.CellStyle.ForeColor = Color.FromArgb(0, 70, 170);   // editable
    }

    // ---- mouse-wheel forwarded from the host: zoom when the cursor is over the view ----
    public void HandleExternalMouseWheel(MouseEventArgs e)
    {
        try
        {
            // The wheel is forwarded from the host window, so the cursor is tested against the
            // view's screen rectangle before zooming.
            if (_gl == null || !_glHost.IsHandleCreated || !_glHost.Visible) return;
            Rectangle host = _glHost.RectangleToScreen(_glHost.ClientRectangle);
            if (host.Contains(Control.MousePosition)) _gl.ZoomByWheel(e.Delta);
        }
        catch { /* host unavailable: ignore */ }
    }

    private static readonly double[] Dias = new double[] { 8, 10, 12, 14, 16, 18, 20, 22, 25, 28, 32 };
}
}
