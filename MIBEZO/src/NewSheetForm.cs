/*
 * Collects a drawing sheet's properties in a modal dialog and hands them back on OK. The
 * constructor builds the controls first, then fills them from the given sheet. When no sheet is
 * given, it fills them from a temporary sheet that carries the next free sheet number. Picking the
 * Custom paper is what enables the width and height boxes. OK either overwrites the given sheet's
 * properties or fills a fresh sheet, and sets ResultSheet to it; on Cancel ResultSheet stays null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Dialog for a new drawing sheet or for editing one: number, name, paper, orientation, custom
    /// size, drawn-by and notes. An existing sheet is edited in place on OK; a new one is returned
    /// in ResultSheet.
    /// </summary>
    public class NewSheetForm : Form
    {
        /// <summary>
        /// Null until OK is clicked; after OK it is either the edited sheet itself or a newly
        /// created one.
        /// </summary>
        public DrawingSheet ResultSheet { get; private set; }

        /// <summary>
        /// The sheet being edited, or null for a new sheet. BuildUi reads it to choose the caption,
        /// so it must be assigned before BuildUi runs.
        /// </summary>
        private readonly DrawingSheet _sheet;
        private TextBox _number;
        private TextBox _name;
        private ComboBox _paper;
        private CheckBox _landscape;
        private NumericUpDown _width;
        private NumericUpDown _height;
        private TextBox _drawnBy;
        private TextBox _notes;

        public NewSheetForm(DrawingSheet sheet)
        {
            _sheet = sheet;
            BuildUi();
            // For a new sheet the fields are seeded from a throwaway sheet with default values and
            // the next sheet number; this object is not the one Ok_Click returns.
            DrawingSheet src = sheet ?? new DrawingSheet { Number = DrawingSheetStore.NextSheetNumber() };
            _number.Text = src.Number;
            _name.Text = src.Name;
            _paper.SelectedItem = src.Paper;
            _landscape.Checked = src.Landscape;
            // Stored sizes are clamped into the 50 to 5000 mm range the boxes allow, because
            // NumericUpDown.Value throws for values outside Minimum and Maximum.
            _width.Value = Clamp((decimal)src.CustomWidthMm, _width);
            _height.Value = Clamp((decimal)src.CustomHeightMm, _height);
            _drawnBy.Text = src.DrawnBy;
            _notes.Text = src.Notes;
            // Setting SelectedItem raises SelectedIndexChanged only when the index actually
            // changes, so the enabled state is also set here directly.
            UpdateCustomEnabled();
        }

        /// <summary>
        /// Limits v to the control's range: with the 50 to 5000 limits, 30 becomes 50, 6000 becomes
        /// 5000 and 297 stays 297.
        /// </summary>
        private static decimal Clamp(decimal v, NumericUpDown n)
        {
            return Math.Max(n.Minimum, Math.Min(n.Maximum, v));
        }

        private void BuildUi()
        {
            Text = _sheet == null ? UiLang.T("New Sheet", "لوحة جديدة", "Новый лист") : UiLang.T("Sheet Properties", "خصائص اللوحة", "Свойства листа");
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
            // The label column sizes to its longest caption; the input column is a fixed 220
            // pixels.
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220));

            _number = new TextBox { Dock = DockStyle.Fill };
            _name = new TextBox { Dock = DockStyle.Fill };
            // DropDownList allows only the SheetPaperKind values added below, so free text never
            // reaches Paper.
            _paper = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            foreach (SheetPaperKind k in Enum.GetValues(typeof(SheetPaperKind))) _paper.Items.Add(k);
            _paper.SelectedIndexChanged += (s, e) => UpdateCustomEnabled();
            _landscape = new CheckBox { Text = UiLang.T("Landscape", "أفقي", "Альбомная"), AutoSize = true };
            _width = new NumericUpDown { Minimum = 50, Maximum = 5000, DecimalPlaces = 1, Dock = DockStyle.Fill };
            _height = new NumericUpDown { Minimum = 50, Maximum = 5000, DecimalPlaces = 1, Dock = DockStyle.Fill };
            _drawnBy = new TextBox { Dock = DockStyle.Fill };
            _notes = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 60, ScrollBars = ScrollBars.Vertical };

            AddRow(grid, UiLang.T("Number", "الرقم", "Номер"), _number);
            AddRow(grid, UiLang.T("Name", "الاسم", "Название"), _name);
            AddRow(grid, UiLang.T("Paper", "الورق", "Формат"), _paper);
            AddRow(grid, "", _landscape);
            AddRow(grid, UiLang.T("Custom width (mm)", "العرض المخصص (مم)", "Ширина (мм)"), _width);
            AddRow(grid, UiLang.T("Custom height (mm)", "الارتفاع المخصص (مم)", "Высота (мм)"), _height);
            AddRow(grid, UiLang.T("Drawn by", "رسم بواسطة", "Разработал"), _drawnBy);
            AddRow(grid, UiLang.T("Notes", "ملاحظات", "Примечания"), _notes);

            // In a right-to-left flow the first control added sits rightmost, so Cancel ends up to
            // the right of OK.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // Both buttons carry a DialogResult, so the dialog closes on them. Ok_Click runs on
            // the click before the form closes and copies the values out.
            var ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The button row goes below the last field row and spans both columns.
            grid.Controls.Add(buttons, 0, grid.RowCount);
            grid.SetColumnSpan(buttons, 2);
            grid.RowCount++;

            Controls.Add(grid);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Appends one row: the caption goes in column 0 and the control in column 1, at row index
        /// RowCount. RowCount then grows so the next call lands below. An empty label leaves column
        /// 0 blank, as for the Landscape box.
        /// </summary>
        private static void AddRow(TableLayoutPanel grid, string label, Control c)
        {
            grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 6, 3) }, 0, grid.RowCount);
            grid.Controls.Add(c, 1, grid.RowCount);
            grid.RowCount++;
        }

        private void UpdateCustomEnabled()
        {
            // The type test makes a missing selection (null) count as not custom, so both size
            // boxes are disabled then.
            bool custom = _paper.SelectedItem is SheetPaperKind && (SheetPaperKind)_paper.SelectedItem == SheetPaperKind.Custom;
            _width.Enabled = custom;
            _height.Enabled = custom;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // An edited sheet keeps its identity and viewports; only its properties change.
            DrawingSheet target = _sheet ?? new DrawingSheet();
            // Number and name are trimmed; drawn-by and notes are kept exactly as typed.
            target.Number = _number.Text.Trim();
            target.Name = _name.Text.Trim();
            // With no paper selected the target keeps its current Paper, which for a new sheet is
            // the DrawingSheet default.
            if (_paper.SelectedItem is SheetPaperKind) target.Paper = (SheetPaperKind)_paper.SelectedItem;
            target.Landscape = _landscape.Checked;
            // The custom sizes are copied even when the boxes are disabled, so a sheet on a
            // standard paper still stores the sizes shown.
            target.CustomWidthMm = (double)_width.Value;
            target.CustomHeightMm = (double)_height.Value;
            target.DrawnBy = _drawnBy.Text;
            target.Notes = _notes.Text;
            ResultSheet = target;
        }
    }
}
