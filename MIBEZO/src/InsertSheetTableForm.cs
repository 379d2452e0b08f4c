using System;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Asks for the size of a table to place on a sheet: rows, columns and header rows.
    /// </summary>
    public class InsertSheetTableForm : Form
    {
        public int ResultRows { get; private set; } = 3;
        public int ResultCols { get; private set; } = 4;
        public int ResultHeaderRows { get; private set; } = 1;

        private readonly NumericUpDown _rows = new NumericUpDown { Minimum = 1, Maximum = 200, Value = 3 };
        private readonly NumericUpDown _cols = new NumericUpDown { Minimum = 1, Maximum = 50, Value = 4 };
        private readonly NumericUpDown _header = new NumericUpDown { Minimum = 0, Maximum = 10, Value = 1 };

        public InsertSheetTableForm()
        {
            Text = UiLang.T("Insert Table", "إدراج جدول", "Вставить таблицу");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            AddRow(grid, UiLang.T("Rows", "الصفوف", "Строки"), _rows);
            AddRow(grid, UiLang.T("Columns", "الأعمدة", "Столбцы"), _cols);
            AddRow(grid, UiLang.T("Header rows", "صفوف العنوان", "Строки заголовка"), _header);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            var ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                ResultRows = (int)_rows.Value;
                ResultCols = (int)_cols.Value;
                // Header rows never exceed the table's rows.
                ResultHeaderRows = Math.Min((int)_header.Value, ResultRows);
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            grid.Controls.Add(buttons, 0, grid.RowCount);
            grid.SetColumnSpan(buttons, 2);
            grid.RowCount++;
            Controls.Add(grid);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static void AddRow(TableLayoutPanel grid, string label, Control c)
        {
            grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 6, 3) }, 0, grid.RowCount);
            grid.Controls.Add(c, 1, grid.RowCount);
            grid.RowCount++;
        }
    }
}
