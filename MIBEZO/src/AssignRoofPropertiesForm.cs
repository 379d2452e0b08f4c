/*
 * Shows a dialog whose property grid edits section, reference story, level offset and footprint
 * offset for the roofs chosen by RoofAssignModel. The constructor builds the layout, disables
 * editing when CanMutateArchitecturalElements returns false, and loads the model from the current
 * selection. Apply and OK push grid edits into the model and copy only the changed values onto
 * each target roof. They then mark the model changed, rebuild roof surfaces, redraw the views and
 * reload the model. ApplyFootprintOffset reshapes a roof outline by undoing its old offset before
 * applying the new one.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MIBEZO
{
    public class AssignRoofPropertiesForm : Form
    {
        private readonly PropertyGrid _grid;
        private readonly Button _btnOk;
        private readonly Button _btnApply;
        /// <summary>
        /// The grid's SelectedObject. Its snapshot of the loaded values decides which rows count as
        /// edits.
        /// </summary>
        private readonly RoofAssignModel _model = new RoofAssignModel();

        public AssignRoofPropertiesForm()
        {
            Text = UiLang.T("Assign Roof Properties", "إسناد خصائص السقف", "Назначить свойства крыши");
            Width = 460;
            Height = 280;
            MinimumSize = new Size(400, 240);
            StartPosition = FormStartPosition.CenterScreen;
            Font = new Font("Segoe UI", 9f);
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            _grid = new PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = false,
                PropertySort = PropertySort.NoSort,
                Font = Font
            };
            if (Myglobals.TheLanguage == 1) _grid.RightToLeft = RightToLeft.Yes;

            // The button bar forces left-to-right so the button order stays the same in every
            // language. With RightToLeft flow the first added control sits at the right edge:
            // Apply is on the right, Close in the middle and OK on the left.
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
            _btnOk = new Button { Text = UiLang.Ok, Width = 90, Height = 28 };

            btnClose.Click += (_, __) => Close();
            _btnApply.Click += (_, __) => ApplyToSelection();
            _btnOk.Click += (_, __) => { ApplyToSelection(); Close(); };

            bottom.Controls.Add(_btnApply);
            bottom.Controls.Add(btnClose);
            bottom.Controls.Add(_btnOk);
            Controls.Add(_grid);
            Controls.Add(bottom);
            // Enter runs OK, which applies and then closes. Escape runs Close, which closes
            // without applying.
            AcceptButton = _btnOk;
            CancelButton = btnClose;

            if (!ArchOpeningSupport.CanMutateArchitecturalElements())
            {
                _btnOk.Enabled = false;
                _btnApply.Enabled = false;
                _grid.Enabled = false;
            }

            _model.LoadFromSelection();
            _grid.SelectedObject = _model;
            // NoSort keeps the rows in the order the model's GetProperties returns them, not
            // alphabetical.
            _grid.PropertySort = PropertySort.NoSort;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Centres on the working area of the owner's screen when a live owner exists,
            // otherwise on this form's screen. Math.Max(0, …) pins the form to the top-left when
            // it is larger than the area. Example: a 1920-wide area and a 460-wide form give Left
            // + 730.
            var scr = Owner != null && !Owner.IsDisposed ? Screen.FromControl(Owner) : Screen.FromControl(this);
            var wa = scr.WorkingArea;
            Location = new Point(wa.Left + Math.Max(0, (wa.Width - Width) / 2), wa.Top + Math.Max(0, (wa.Height - Height) / 2));
        }

        private void ApplyToSelection()
        {
            if (!ArchOpeningSupport.CanMutateArchitecturalElements()) return;
            // Pushes a value still being typed in the grid into the model first, so pressing OK
            // mid-edit does not lose the last change.
            CommitPropertyGrid(_grid);
            if (!_model.HasEdits) return;

            int section;
            int story;
            double level;
            double foot;
            bool hasSection = _model.TrySection(out section);
            bool hasStory = _model.TryStory(out story);
            bool hasLevel = _model.TryLevelOffset(out level);
            bool hasFoot = _model.TryFootprintOffset(out foot);
            // Each flag is true only when its row differs from the snapshot taken at load, so
            // untouched rows are never written.
            if (!hasSection && !hasStory && !hasLevel && !hasFoot) return;

            var indexes = RoofAssignModel.TargetIndexes();
            bool applied = false;
            for (int i = 0; i < indexes.Count; i++)
            {
                // Missing or null store entries are skipped. If every target is skipped, applied
                // stays false and nothing is marked changed or redrawn.
                if (!Core.Model.RoofStoreAccess.TryGet(indexes[i], out var roof)) continue;
                if (roof == null) continue;
                if (hasSection) roof.SectionIndex = section;
                if (hasStory) roof.ReferenceStory = story;
                if (hasLevel) roof.LevelOffset = level;
                // Runs after both the story and the offset are assigned, so the points are
                // re-levelled from the final values.
                if (hasStory || hasLevel) Core.Model.RoofStoreAccess.ApplyLevelToPoints(roof);
                if (hasFoot) ApplyFootprintOffset(roof, foot);
                applied = true;
            }

            if (!applied) return;
            Core.Model.RoofStoreAccess.MarkDirty();
            AmsDraw.MakeAllSurfaceRoofs();
            Myglobals.TheFileIsChanged = 1;
            // Failures in temp files and redrawing are swallowed, so the model still reloads
            // below.
            try
            {
                var main = MainForm.TryGetMainForm();
                if (main != null) main.MakeTempFiles(true);
            }
            catch { }
            try
            {
                GlSectionCaps.Invalidate();
                var dr = new DROWcls();
                dr.Render2d();
                dr.Render3d();
                dr.Renderelev();
            }
            catch { }

            // Reloading resets the snapshot to the applied values. A second Apply with no new
            // edits then stops at the HasEdits check.
            _model.LoadFromSelection();
            _grid.SelectedObject = _model;
            _grid.PropertySort = PropertySort.NoSort;
        }

        internal static void ApplyFootprintOffset(MIBEZO.Classes.StructuralRoofElement roof, double newFoot)
        {
            double oldFoot = roof.FootprintOffset;
            // If the offset is unchanged within 1e-9, or the outline has fewer than 3 points, only
            // the value is stored and no points move.
            if (Math.Abs(newFoot - oldFoot) <= 1e-9 || roof.PointNumbers < 3)
            {
                roof.FootprintOffset = newFoot;
                return;
            }

            // Copies the 1-based PointX into outer and PointY into inner, both 0-based, for the
            // solver.
            int n0 = roof.PointNumbers;
            var outer = new double[n0];
            var inner = new double[n0];
            for (int i = 0; i < n0; i++)
            {
                outer[i] = roof.PointX[i + 1];
                inner[i] = roof.PointY[i + 1];
            }

            // Removes the old offset first so offsets don't stack. With oldFoot 0.5 and newFoot
            // 0.8, the outline moves by -0.5 and then by +0.8. A failed solve, or one giving fewer
            // than 3 points, keeps the current arrays.
            if (Math.Abs(oldFoot) > 1e-9)
            {
                double[] b1X, b1Y;
                int m1;
                if (MIBEZO.Classes.RoofFootprintSolver.TryOffsetPolygon(outer, inner, n0, -oldFoot, out b1X, out b1Y, out m1) && m1 >= 3)
                {
                    outer = b1X;
                    inner = b1Y;
                    n0 = m1;
                }
            }

            if (Math.Abs(newFoot) > 1e-9)
            {
                double[] b2X, b2Y;
                int m2;
                if (MIBEZO.Classes.RoofFootprintSolver.TryOffsetPolygon(outer, inner, n0, newFoot, out b2X, out b2Y, out m2) && m2 >= 3)
                {
                    outer = b2X;
                    inner = b2Y;
                    n0 = m2;
                }
            }

            // Clamps the point count to 39 before writing back into the 1-based arrays.
            if (n0 >= 40) n0 = 39;
            roof.PointNumbers = n0;
            for (int i = 1; i <= n0; i++)
            {
                roof.PointX[i] = outer[i - 1];
                roof.PointY[i] = inner[i - 1];
            }

            roof.FootprintOffset = newFoot;
        }

        private static void CommitPropertyGrid(PropertyGrid grid)
        {
            // Uses reflection on the grid's PropertyGridView child to close any open drop-down and
            // then commit the edited value. Only the first matching child is used, and any
            // exception is ignored.
            if (grid == null || grid.IsDisposed) return;
            try
            {
                foreach (Control c in grid.Controls)
                {
                    if (c == null || c.GetType().Name != "PropertyGridView") continue;
                    var close = c.GetType().GetMethod("CloseDropDown", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (close != null) close.Invoke(c, null);
                    var commit = c.GetType().GetMethod("CommitValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (commit != null) commit.Invoke(c, null);
                    break;
                }
            }
            catch { }
        }
    }
}
