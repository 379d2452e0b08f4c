/*
 * Provides two roof dialogs that write straight into the roof stores. RoofSectionForm edits
 * layered roof sections: the list shows sections by 1-based store index, and the name box and
 * layer grid edit the selected one. Each edit goes back into the section store at once, while the
 * surface rebuild and temp-file refresh wait until OK or closing. RoofPropertiesForm edits the
 * roofs in RoofAssignModel.SelectedIndexes: a timer polls that selection, a property grid shows
 * the shared fields, and for one roof a grid lists per-edge slope settings. Apply writes these
 * into each selected roof and re-renders the views.
 */
using MIBEZO.Classes;
using MIBEZO.Core.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MIBEZO
{
    public class RoofSectionForm : Form
    {
        private readonly ListBox _list;
        private readonly TextBox _name;
        private readonly DataGridView _grid;
        private readonly Label _total;
        private readonly Label _lblName;
        /// <summary>
        /// Set by any store change and cleared by CommitUndoIfDirty, so the redraw and temp-file
        /// refresh run once per batch of edits and not once per cell.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// True while SaveCurrent rebuilds the list, so the SelectedIndexChanged that the rebuild
        /// raises does not reload the grid from the store mid-save.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Store index of the section shown in the editors; LoadSelected sets it and SaveCurrent
        /// writes to it.
        /// </summary>
        private int _current = 1;

        public RoofSectionForm()
        {
            Text = UiLang.T("Roof Sections", "مقاطع السقف", "Сечения крыши");
            Width = 560; Height = 420; FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = new Font("Segoe UI", 9);
            // When TheLanguage is 1 the dialog is laid out right to left.
            if (Myglobals.TheLanguage == 1) RightToLeft = RightToLeft.Yes;

            RoofSectionStoreAccess.EnsureDefaultSection();

            _list = new ListBox { Left = 12, Top = 12, Width = 160, Height = 280 };
            // Selecting a list entry loads that section into the name box and grid.
            _list.SelectedIndexChanged += delegate { LoadSelected(); };
            var btnAdd = new Button { Text = UiLang.T("Add", "إضافة", "Добавить"), Left = 12, Top = 300, Width = 75 };
            btnAdd.Click += delegate { AddSection(); };
            var btnDel = new Button { Text = UiLang.T("Delete", "حذف", "Удалить"), Left = 97, Top = 300, Width = 75 };
            btnDel.Click += delegate { DeleteSection(); };

            _lblName = new Label { Text = UiLang.T("Name", "الاسم", "Имя"), Left = 190, Top = 12, AutoSize = true };
            _name = new TextBox { Left = 190, Top = 32, Width = 330 };
            // Edits are saved when focus leaves the name box or a cell edit ends, so the store
            // holds what the editors show.
            _name.Leave += delegate { SaveCurrent(); };

            _grid = new DataGridView { Left = 190, Top = 70, Width = 330, Height = 220,
                AllowUserToAddRows = true, AllowUserToDeleteRows = true,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false };
            _grid.Columns.Add("Function", UiLang.T("Function", "الوظيفة", "Функция"));
            _grid.Columns.Add("Thickness", UiLang.T("Thickness (m)", "السماكة (م)", "Толщина (м)"));
            _grid.Columns.Add("Material", UiLang.T("Material", "مادة", "Материал"));
            _grid.CellEndEdit += delegate { SaveCurrent(); };

            _total = new Label { Left = 190, Top = 300, AutoSize = true };
            var btnOk = new Button { Text = UiLang.Ok, Left = 430, Top = 340, Width = 90, DialogResult = DialogResult.OK };
            // OK saves the editors first and then commits; the commit clears _dirty, so the
            // FormClosing handler that follows does nothing more.
            btnOk.Click += delegate { SaveCurrent(); CommitUndoIfDirty(); Close(); };
            Controls.AddRange(new Control[] { _list, btnAdd, btnDel, _lblName, _name, _grid, _total, btnOk });
            // Closing by any other route still commits pending store changes.
            FormClosing += delegate { CommitUndoIfDirty(); };

            ReloadList();
            // Selecting the first entry raises LoadSelected, which fills the editors.
            if (_list.Items.Count > 0) _list.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the list as "index: name" for store indexes 1 to RoofS.Number, showing "Roof"
        /// for an empty name and adding no entry for a missing slot.
        /// </summary>
        private void ReloadList()
        {
            _list.Items.Clear();
            for (int i = 1; i <= RoofS.Number; i++)
            {
                StructuralRoofSection s;
                if (RoofSectionStoreAccess.TryGet(i, out s) && s != null)
                    _list.Items.Add(i + ": " + (string.IsNullOrEmpty(s.Name) ? "Roof" : s.Name));
            }
        }

        /// <summary>
        /// Copies the selected section into the editors, with thicknesses shown to at most three
        /// decimals (0.12345 shows as 0.123), then refreshes the total label.
        /// </summary>
        private void LoadSelected()
        {
            // Ignored while SaveCurrent restores the selection, because reloading then would
            // replace the grid the user is still editing.
            if (_list.SelectedIndex < 0 || _saving) return;
            _current = _list.SelectedIndex + 1;
            StructuralRoofSection s;
            if (!RoofSectionStoreAccess.TryGet(_current, out s) || s == null) return;
            _name.Text = s.Name ?? "";
            _grid.Rows.Clear();
            if (s.Layers != null)
                for (int i = 0; i < s.Layers.Count; i++)
                {
                    StructuralRoofLayer L = s.Layers[i];
                    _grid.Rows.Add(L.Function, L.Thickness.ToString("0.###"), L.MaterialIndex);
                }
            UpdateTotalLabel(s);
        }

        /// <summary>
        /// Rebuilds the current section's layers from the grid rows, skipping the blank new-row
        /// placeholder. It sets the layer count and both thickness fields to the sum of the row
        /// thicknesses: rows of 0.2 and 0.05 give 0.25.
        /// </summary>
        private void SaveCurrent()
        {
            StructuralRoofSection s;
            if (!RoofSectionStoreAccess.TryGet(_current, out s) || s == null) return;
            s.Name = _name.Text ?? "";
            s.Layers.Clear();
            double total = 0;
            foreach (DataGridViewRow row in _grid.Rows)
            {
                if (row.IsNewRow) continue;
                string fn = Convert.ToString(row.Cells[0].Value) ?? "";
                // A blank or unparseable thickness counts as 0 and adds nothing to the total.
                double th = 0; double.TryParse(Convert.ToString(row.Cells[1].Value), out th);
                int mat = 1; int.TryParse(Convert.ToString(row.Cells[2].Value), out mat);
                // Every layer written here is marked Structural = 1.
                s.Layers.Add(new StructuralRoofLayer { Function = fn, Thickness = th, MaterialIndex = mat, Structural = 1 });
                total += th;
            }
            s.LayersNumber = s.Layers.Count;
            s.AllThickness = total;
            s.TotalThickness = total;
            // Runs after Name, Layers and the thickness fields are set, so it sees the updated
            // values.
            s.CopyLiveToDraft();
            RoofSectionStoreAccess.MarkDirty();
            _dirty = true;
            UpdateTotalLabel(s);
            // ReloadList clears the ListBox, which drops the selection, so the index is saved and
            // restored. Restoring it does not reload the grid.
            int keep = _list.SelectedIndex;
            _saving = true;
            try
            {
                ReloadList();
                if (keep >= 0 && keep < _list.Items.Count) _list.SelectedIndex = keep;
            }
            finally
            {
                _saving = false;
            }
        }

        /// <summary>
        /// Runs the follow-up work for pending edits once: it flags the file as changed, rebuilds
        /// every roof surface and asks the main form to refresh its temp files. _dirty is cleared
        /// first, so a second call, such as the FormClosing one after OK, returns at once. Failures
        /// in the rebuild or the refresh are swallowed, so the dialog can still close.
        /// </summary>
        private void CommitUndoIfDirty()
        {
            if (!_dirty) return;
            _dirty = false;
            Myglobals.TheFileIsChanged = 1;
            try { AmsDraw.MakeAllSurfaceRoofs(); } catch { }
            try
            {
                Form mf = MainForm.TryGetMainForm();
                MainForm main = mf as MainForm;
                if (main != null) main.MakeTempFiles(true);
            }
            catch { }
        }

        /// <summary>
        /// A null section shows 0 m.
        /// </summary>
        private void UpdateTotalLabel(StructuralRoofSection s)
        {
            double t = s != null ? s.TotalThickness : 0;
            _total.Text = UiLang.T("Total thickness: ", "السماكة الكلية: ", "Общая толщина: ") +
                          t.ToString("0.###") + " m";
        }

        /// <summary>
        /// Saves the open section first so its edits are kept. It then creates the section at index
        /// RoofS.Number + 1, for example 4 when three exist, named "Roof 4" with one 0.2 m
        /// structural layer, and selects the last list entry.
        /// </summary>
        private void AddSection()
        {
            SaveCurrent();
            int idx = RoofS.Number + 1;
            StructuralRoofSection ns = RoofSectionStoreAccess.Ensure(idx);
            ns.Name = "Roof " + idx;
            ns.LayersNumber = 1;
            ns.Layers.Clear();
            ns.Layers.Add(new StructuralRoofLayer
            {
                Function = "Structure",
                MaterialIndex = 1,
                Thickness = 0.2,
                Structural = 1
            });
            ns.AllThickness = 0.2;
            ns.TotalThickness = 0.2;
            ns.CopyLiveToDraft();
            RoofSectionStoreAccess.MarkDirty();
            _dirty = true;
            ReloadList();
            _list.SelectedIndex = _list.Items.Count - 1;
        }

        /// <summary>
        /// Refuses to delete when RoofS.Number is 1 or less. After removal it reselects the same
        /// list position, or the last one if the deleted entry was last: deleting entry 3 of 3
        /// selects the new second entry, and deleting entry 1 of 3 selects the new first.
        /// </summary>
        private void DeleteSection()
        {
            if (RoofS.Number <= 1)
            {
                UiLang.MsgWarn("At least one roof section is required.",
                               "يجب الإبقاء على مقطع سقف واحد على الأقل.",
                               "Требуется хотя бы одно сечение крыши.");
                return;
            }
            if (_list.SelectedIndex < 0) return;
            int idx = _list.SelectedIndex + 1;
            RoofSectionStoreAccess.RemoveAt(idx);
            _dirty = true;
            ReloadList();
            if (_list.Items.Count > 0) _list.SelectedIndex = Math.Min(idx - 1, _list.Items.Count - 1);
        }
    }

    /// <summary>
    /// Non-modal editor for the roofs in RoofAssignModel.SelectedIndexes. _signature holds the
    /// comma-joined id list seen at the last reload, and the timer reloads when the live
    /// selection's signature differs. _reloading and _applying stop the timer and nested calls from
    /// reloading during a reload or an apply.
    /// </summary>
    public class RoofPropertiesForm : Form
    {
        private readonly PropertyGrid _props;
        private readonly Label _edgeCaption;
        private readonly DataGridView _grid;
        private readonly Button _btnApply;
        private readonly System.Windows.Forms.Timer _watch;
        private bool _reloading;
        private bool _applying;
        private readonly RoofAssignModel _model = new RoofAssignModel();
        private string _signature = "";

        public RoofPropertiesForm()
        {
            Text = UiLang.T("Roof Properties", "خصائص السقف", "Свойства крыши");
            Width = 620; Height = 520; MinimumSize = new Size(520, 420);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false; MinimizeBox = false;
            ShowInTaskbar = false; TopMost = false;
            // When TheLanguage is 1 the form and its property grid are mirrored right to left.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            _props = new PropertyGrid
            {
                Dock = DockStyle.Top,
                Height = 132,
                ToolbarVisible = false,
                HelpVisible = false,
                PropertySort = PropertySort.NoSort,
                Font = Font
            };
            if (Myglobals.TheLanguage == 1) _props.RightToLeft = RightToLeft.Yes;

            _edgeCaption = new Label
            {
                Dock = DockStyle.Top,
                Height = 24,
                Padding = new Padding(10, 6, 10, 0),
                Text = UiLang.T("Edge slopes", "ميول الأضلاع", "Уклоны рёбер")
            };

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false
            };
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Edge",
                HeaderText = UiLang.T("Edge", "الضلع", "Ребро"),
                ReadOnly = true
            });
            _grid.Columns.Add(new DataGridViewCheckBoxColumn
            {
                Name = "Defines",
                HeaderText = UiLang.T("Defines slope", "يعرّف ميلاً", "Задаёт уклон")
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Pct",
                HeaderText = UiLang.T("Slope (°)", "الميل (°)", "Уклон (°)")
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "RelH",
                HeaderText = UiLang.T("Rel. height (m)", "ارتفاع نسبي (م)", "Отн. высота (м)")
            });

            var bottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 46,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8, 8, 8, 8),
                WrapContents = false,
                RightToLeft = RightToLeft.No
            };
            var btnClose = new Button { Text = UiLang.Close, Width = 90, Height = 28 };
            _btnApply = new Button { Text = UiLang.Apply, Width = 90, Height = 28 };
            btnClose.Click += delegate { Close(); };
            _btnApply.Click += delegate { Apply(); };
            bottom.Controls.Add(btnClose);
            bottom.Controls.Add(_btnApply);

            Controls.Add(_grid);
            Controls.Add(_edgeCaption);
            Controls.Add(_props);
            Controls.Add(bottom);
            AcceptButton = _btnApply; CancelButton = btnClose;

            // When CanMutateArchitecturalElements is false the form is read-only: Apply, the
            // property grid and the edge grid are disabled.
            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                _btnApply.Enabled = false;
                _props.Enabled = false;
                _grid.Enabled = false;
            }

            // Loads before the timer starts, so _signature is already set at the first tick.
            ReloadFromSelection();

            _watch = new System.Windows.Forms.Timer { Interval = 300 };
            // Every 300 ms, compares the current selection signature with the one last loaded and
            // reloads only on a change. Ticks during a reload, during an apply or after disposal
            // are skipped.
            _watch.Tick += delegate
            {
                if (_reloading || _applying || IsDisposed) return;
                if (SelectionSignature() == _signature) return;
                ReloadFromSelection();
            };
            _watch.Start();
            // The timer is stopped and disposed with the form, so no tick runs against disposed
            // controls.
            FormClosed += delegate { _watch.Stop(); _watch.Dispose(); };
        }

        public RoofPropertiesForm(int roofIndex) : this() { }

        /// <summary>
        /// Centers the form in the working area of the owner's screen, or of its own screen when
        /// there is no live owner, and never places it above or left of that area. A 620-wide form
        /// in a 1920-wide area starting at x 0 goes to x 650; a form wider than the area sits at
        /// its left edge.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TopMost = false;
            Screen screen = Owner != null && !Owner.IsDisposed
                ? Screen.FromControl(Owner)
                : Screen.FromControl(this);
            Rectangle wa = screen.WorkingArea;
            Location = new Point(
                wa.Left + Math.Max(0, (wa.Width - Width) / 2),
                wa.Top + Math.Max(0, (wa.Height - Height) / 2));
        }

        /// <summary>
        /// Rebuilds the form from the current selection, storing the signature before loading so
        /// the timer sees no change afterwards. With exactly one roof the edge caption and grid are
        /// shown and filled; otherwise they are hidden and the property grid fills the form.
        /// Rebinding the property grid to _model makes it re-read the loaded values.
        /// </summary>
        public void ReloadFromSelection()
        {
            if (IsDisposed || _reloading) return;
            _reloading = true;
            try
            {
                List<int> ids = RoofAssignModel.SelectedIndexes();
                _signature = SelectionSignature();
                _model.LoadFromExplicitSelection();
                bool single = ids.Count == 1;
                _edgeCaption.Visible = single;
                _grid.Visible = single;
                _props.Dock = single ? DockStyle.Top : DockStyle.Fill;
                if (single) _props.Height = 132;
                _grid.Rows.Clear();
                if (single) FillEdges(ids[0]);
                _props.SelectedObject = _model;
                _props.PropertySort = PropertySort.NoSort;
                TopMost = false;
            }
            finally
            {
                _reloading = false;
            }
        }

        /// <summary>
        /// Joins the selected ids with commas, so 3 and 7 give "3,7". An empty selection gives an
        /// empty string, which matches the initial _signature.
        /// </summary>
        private static string SelectionSignature()
        {
            List<int> ids = RoofAssignModel.SelectedIndexes();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < ids.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(ids[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds one row per edge of the roof outline. Edge i runs from point i to point i + 1, and
        /// the last edge wraps to point 1: with four points the rows are 1 → 2, 2 → 3, 3 → 4 and 4
        /// → 1. The per-edge arrays are read 1-based; a missing array or index gives relative
        /// height 0, "not defining" and slope 30 before clamping.
        /// </summary>
        private void FillEdges(int roofIndex)
        {
            StructuralRoofElement roof;
            if (!RoofStoreAccess.TryGet(roofIndex, out roof) || roof == null) return;
            int n = roof.PointNumbers;
            for (int i = 1; i <= n; i++)
            {
                int j = i == n ? 1 : i + 1;
                double rh = roof.EdgeRelativeHeight != null && i < roof.EdgeRelativeHeight.Length
                    ? roof.EdgeRelativeHeight[i] : 0;
                bool defines = roof.EdgeDefinesSlope != null && i < roof.EdgeDefinesSlope.Length
                    && roof.EdgeDefinesSlope[i] != 0;
                double slopeDeg = roof.EdgeSlopePercent != null && i < roof.EdgeSlopePercent.Length
                    ? roof.EdgeSlopePercent[i] : 30;
                // The slope is clamped by the same solver call WriteEdges uses, so the grid shows
                // what Apply would store.
                _grid.Rows.Add(i + " → " + j, defines, RoofFootprintSolver.ClampSlopeDegrees(slopeDeg).ToString("0.##"), rh.ToString("0.###"));
            }
        }

        /// <summary>
        /// Pushes pending edits out of both grids, then writes each field the model reports through
        /// its Try calls to every selected roof. Story or offset changes re-level the roof points.
        /// Edge rows are written only for a single selection, matching when the edge grid is shown.
        /// When at least one roof was found and something was written, the store is marked dirty,
        /// surfaces are rebuilt, the file is flagged changed, and temp files and views are
        /// refreshed.
        /// </summary>
        private void Apply()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;
            // Guards against re-entry while an apply is running.
            if (_applying) return;
            _applying = true;
            try
            {
                CommitPropertyGrid(_props);
                // Commits a cell still in edit mode, so its typed value is in the cell when
                // WriteEdges reads it.
                try { _grid.EndEdit(); } catch { }

                List<int> ids = RoofAssignModel.SelectedIndexes();
                bool applySection = _model.TrySection(out int newSection);
                bool applyStory = _model.TryStory(out int newStory);
                bool applyOffset = _model.TryLevelOffset(out double newOffset);
                bool applyFootprint = _model.TryFootprintOffset(out double newFootprint);
                bool hasEdges = ids.Count == 1;

                bool any = false;
                for (int k = 0; k < ids.Count; k++)
                {
                    StructuralRoofElement roof;
                    if (!RoofStoreAccess.TryGet(ids[k], out roof) || roof == null) continue;
                    if (applySection) roof.SectionIndex = newSection;
                    if (applyStory) roof.ReferenceStory = newStory;
                    if (applyOffset) roof.LevelOffset = newOffset;
                    // Points are re-levelled after both the story and the offset are set, so one
                    // call uses both new values.
                    if (applyStory || applyOffset)
                        RoofStoreAccess.ApplyLevelToPoints(roof);
                    if (applyFootprint)
                        AssignRoofPropertiesForm.ApplyFootprintOffset(roof, newFootprint);
                    if (hasEdges) WriteEdges(roof);
                    any = true;
                }
                if (any && (applySection || applyStory || applyOffset || applyFootprint || hasEdges))
                {
                    RoofStoreAccess.MarkDirty();
                    AmsDraw.MakeAllSurfaceRoofs();
                    Myglobals.TheFileIsChanged = 1;
                    try
                    {
                        MainForm main = MainForm.TryGetMainForm();
                        if (main != null) main.MakeTempFiles(true);
                    }
                    catch { }
                    // View refresh failures are swallowed, so the data changes above still stand.
                    try
                    {
                        GlSectionCaps.Invalidate();
                        DROWcls v = new DROWcls();
                        v.Render2d();
                        v.Render3d();
                        v.Renderelev();
                    }
                    catch
                    {
                    }
                }
                // Reloads so the form shows the stored values, including any clamping done on
                // write.
                ReloadFromSelection();
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>
        /// Copies the edge rows into the roof's 1-based per-edge arrays, for no more rows than the
        /// roof has points. The relative height array is replaced by a new 40-entry one when it is
        /// missing or shorter than 40.
        /// </summary>
        private void WriteEdges(StructuralRoofElement roof)
        {
            int rows = Math.Min(_grid.Rows.Count, roof.PointNumbers);
            if (roof.EdgeRelativeHeight == null || roof.EdgeRelativeHeight.Length < 40)
                roof.EdgeRelativeHeight = new double[40];

            for (int k = 0; k < rows; k++)
            {
                int idx = k + 1;
                bool defines = false;
                object defRaw = _grid.Rows[k].Cells[1].Value;
                // The checkbox cell normally holds a bool; any other value is parsed as text, and
                // anything unparseable counts as not defining.
                if (defRaw is bool) defines = (bool)defRaw;
                else bool.TryParse(Convert.ToString(_grid.Rows[k].Cells[1].Value), out defines);
                double slopeDeg = 30;
                double.TryParse(Convert.ToString(_grid.Rows[k].Cells[2].Value), out slopeDeg);
                double rh = 0;
                double.TryParse(Convert.ToString(_grid.Rows[k].Cells[3].Value),
                    NumberStyles.Float, CultureInfo.CurrentCulture, out rh);
                // A zero result, whether a real 0 or a failed parse, is tried again with the
                // invariant culture. Under a culture that uses a comma decimal separator, "1.5"
                // fails first and then parses as 1.5.
                if (Math.Abs(rh) < 1e-12)
                {
                    double.TryParse(Convert.ToString(_grid.Rows[k].Cells[3].Value),
                        NumberStyles.Float, CultureInfo.InvariantCulture, out rh);
                }
                // Relative height is limited to -200..200 m.
                if (rh < -200) rh = -200;
                if (rh > 200) rh = 200;
                roof.EdgeDefinesSlope[idx] = defines ? 1 : 0;
                roof.EdgeSlopePercent[idx] = RoofFootprintSolver.ClampSlopeDegrees(slopeDeg);
                roof.EdgeRelativeHeight[idx] = rh;
            }
        }

        /// <summary>
        /// Uses reflection on the property grid's internal view control, found by its type name, to
        /// close any open dropdown and commit the value being edited, so Apply reads the final
        /// entry. It stops at the first matching child. If the methods are absent nothing is
        /// invoked, and any exception is swallowed.
        /// </summary>
        private static void CommitPropertyGrid(PropertyGrid grid)
        {
            if (grid == null || grid.IsDisposed) return;
            try
            {
                foreach (Control c in grid.Controls)
                {
                    if (c == null || c.GetType().Name != "PropertyGridView") continue;
                    var closeDrop = c.GetType().GetMethod("CloseDropDown",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                    if (closeDrop != null) closeDrop.Invoke(c, null);
                    var commit = c.GetType().GetMethod("CommitValue",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                    if (commit != null) commit.Invoke(c, null);
                    break;
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Edge editing reuses the whole roof properties form through its roof-index constructor.
    /// </summary>
    public class RoofEdgeEditForm : RoofPropertiesForm
    {
        public RoofEdgeEditForm(int roofIndex) : base(roofIndex) { }
    }
}
