/*
 * Edits one viewport of a sheet in a modal dialog and writes the choices back into that same
 * viewport object on OK. The constructor lays out the rows, then loads the viewport's values into
 * them. The index box is captioned and filled according to the viewport's Kind, and Ok_Click
 * writes it back to the matching index field using the same Kind. When no viewport is passed, a
 * new default one is edited and returned. On Cancel nothing is written and ResultViewport stays
 * null.
 */
using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Places a model view on a sheet or edits one: title, scale, which story / elevation / design
    /// it shows and what it draws. The viewport is edited in place on OK and returned in
    /// ResultViewport.
    /// </summary>
    public class PlaceViewportForm : Form
    {
        /// <summary>
        /// Set only by Ok_Click, to the viewport that was edited.
        /// </summary>
        public SheetViewport ResultViewport { get; private set; }

        /// <summary>
        /// Never null: a null argument is replaced by a new SheetViewport.
        /// </summary>
        private readonly SheetViewport _vp;
        /// <summary>
        /// The controls are created in their field initializers, so they already exist when the
        /// constructor body adds and fills them.
        /// </summary>
        private readonly TextBox _title = new TextBox { Dock = DockStyle.Fill };
        private readonly NumericUpDown _scale = new NumericUpDown { Minimum = 1, Maximum = 10000, Dock = DockStyle.Fill };
        /// <summary>
        /// One box serves the story, elevation or design number, depending on the viewport's Kind.
        /// </summary>
        private readonly NumericUpDown _index = new NumericUpDown { Minimum = 0, Maximum = 100000, Dock = DockStyle.Fill };
        private readonly CheckBox _showTitle = new CheckBox { AutoSize = true };
        private readonly CheckBox _showScale = new CheckBox { AutoSize = true };
        private readonly CheckBox _showGraphics = new CheckBox { AutoSize = true };
        private readonly CheckBox _showStructural = new CheckBox { AutoSize = true };
        private readonly CheckBox _showSolid = new CheckBox { AutoSize = true };
        private readonly CheckBox _monochrome = new CheckBox { AutoSize = true };

        public PlaceViewportForm(SheetViewport vp)
        {
            _vp = vp ?? new SheetViewport();
            Text = UiLang.T("Viewport", "منفذ العرض", "Видовой экран");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            AddRow(grid, UiLang.T("Title", "العنوان", "Заголовок"), _title);
            AddRow(grid, UiLang.T("Scale 1:", "المقياس 1:", "Масштаб 1:"), _scale);
            // The caption of the index row is fixed here from Kind; nothing in this dialog changes
            // Kind afterwards.
            AddRow(grid, IndexLabel(_vp.Kind), _index);
            _showTitle.Text = UiLang.T("Show title", "إظهار العنوان", "Показать заголовок");
            _showScale.Text = UiLang.T("Show scale", "إظهار المقياس", "Показать масштаб");
            _showGraphics.Text = UiLang.T("Show graphics", "إظهار الرسومات", "Показать графику");
            _showStructural.Text = UiLang.T("Show structure", "إظهار الهيكل", "Показать конструкции");
            _showSolid.Text = UiLang.T("Solid", "مصمت", "Сплошной");
            _monochrome.Text = UiLang.T("Monochrome", "أحادي اللون", "Монохромный");
            AddRow(grid, "", _showTitle);
            AddRow(grid, "", _showScale);
            AddRow(grid, "", _showGraphics);
            AddRow(grid, "", _showStructural);
            AddRow(grid, "", _showSolid);
            AddRow(grid, "", _monochrome);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            var ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            grid.Controls.Add(buttons, 0, grid.RowCount);
            grid.SetColumnSpan(buttons, 2);
            grid.RowCount++;
            Controls.Add(grid);
            AcceptButton = ok;
            CancelButton = cancel;

            _title.Text = _vp.Title;
            // A non-positive denominator falls back to 100, and the result is clamped to the box's
            // 1 to 10000 range so setting Value cannot throw. For example, 0 becomes 1:100 and
            // 50000 becomes 1:10000.
            _scale.Value = (decimal)Math.Max(1, Math.Min(10000, _vp.ScaleDenominator > 0 ? _vp.ScaleDenominator : 100));
            // The stored index is clamped the same way, so a negative value shows as 0.
            _index.Value = Math.Max(0, Math.Min(100000, CurrentIndex()));
            _showTitle.Checked = _vp.ShowTitle;
            _showScale.Checked = _vp.ShowScale;
            _showGraphics.Checked = _vp.ShowGraphics;
            _showStructural.Checked = _vp.ShowStructural;
            _showSolid.Checked = _vp.ShowSolid;
            _monochrome.Checked = _vp.Monochrome;
            // A 3D view has no story, elevation or design to choose.
            _index.Enabled = _vp.Kind != SheetViewportKind.View3D;
        }

        /// <summary>
        /// Caption for the index row: elevation for elevations, design number for beam and column
        /// designs, and story for plans, 3D views and any other kind.
        /// </summary>
        private static string IndexLabel(SheetViewportKind kind)
        {
            switch (kind)
            {
                case SheetViewportKind.Elevation: return UiLang.T("Elevation", "الواجهة", "Фасад");
                case SheetViewportKind.BeamDesign:
                case SheetViewportKind.ColumnDesign: return UiLang.T("Design no.", "رقم التصميم", "№ расчёта");
                case SheetViewportKind.View3D: return UiLang.T("Story", "الطابق", "Этаж");
                default: return UiLang.T("Story", "الطابق", "Этаж");
            }
        }

        /// <summary>
        /// Reads the index field that goes with Kind. Beam and column designs share JaezIndex, and
        /// every other kind, including 3D, reads StoryIndex.
        /// </summary>
        private int CurrentIndex()
        {
            switch (_vp.Kind)
            {
                case SheetViewportKind.Elevation: return _vp.ElevIndex;
                case SheetViewportKind.BeamDesign:
                case SheetViewportKind.ColumnDesign: return _vp.JaezIndex;
                default: return _vp.StoryIndex;
            }
        }

        /// <summary>
        /// Same row builder as the sheet dialog: the caption goes in column 0 and the control in
        /// column 1, then RowCount grows for the next row.
        /// </summary>
        private static void AddRow(TableLayoutPanel grid, string label, Control c)
        {
            grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 6, 3) }, 0, grid.RowCount);
            grid.Controls.Add(c, 1, grid.RowCount);
            grid.RowCount++;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // The title is stored as typed, without trimming.
            _vp.Title = _title.Text;
            // The box value becomes the denominator, so 250 means a scale of 1:250.
            _vp.ScaleDenominator = (double)_scale.Value;
            int index = (int)_index.Value;
            // Only the index field matching Kind is written. Kinds without a case here, View3D
            // among them, keep all three index fields as they were.
            switch (_vp.Kind)
            {
                case SheetViewportKind.Elevation: _vp.ElevIndex = index; break;
                case SheetViewportKind.BeamDesign:
                case SheetViewportKind.ColumnDesign: _vp.JaezIndex = index; break;
                case SheetViewportKind.Plan: _vp.StoryIndex = index; break;
            }
            _vp.ShowTitle = _showTitle.Checked;
            _vp.ShowScale = _showScale.Checked;
            _vp.ShowGraphics = _showGraphics.Checked;
            _vp.ShowStructural = _showStructural.Checked;
            _vp.ShowSolid = _showSolid.Checked;
            _vp.Monochrome = _monochrome.Checked;
            // This is the same object that was passed in, or the new one made for a null argument.
            ResultViewport = _vp;
        }
    }
}
