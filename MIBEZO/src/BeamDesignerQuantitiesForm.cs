/*
 * Shows the bar schedule of the beam open in the beam designer as a read-only grid, and copies it,
 * exports it to CSV or prints it. RefreshData takes a ProjectBarScheduleModel from the designer
 * session. BuildColumns lays out six fixed columns plus one per diameter in the model, and
 * FillRows writes one grid row per model row in the same order. The shape-cell painter depends on
 * that order, because it uses the grid row index as a model index. Copy and CSV share one
 * tab-separated text built from the model, printing walks the model rows across pages with a
 * shared row counter, and all three first check License.CanSaveOrExport.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Beam designer window: bar schedule with shape preview.
    /// One row per bar label.
    /// </summary>
    public class BeamDesignerQuantitiesForm : Form
    {
        private readonly DataGridView _grid;
        private readonly Label _totalLabel;
        private readonly Button _btnCopy;
        private readonly Button _btnCsv;
        private readonly Button _btnPrint;
        private readonly Button _btnClose;

        /// <summary>
        /// The schedule currently shown; it is replaced by an empty model when no designer is
        /// available, so it is not null after RefreshData.
        /// </summary>
        private ProjectBarScheduleModel _model = new ProjectBarScheduleModel();
        private string _beamTitle = "";
        /// <summary>
        /// Index of the next model row to print; it carries over between PrintPage calls so each
        /// page resumes where the previous one stopped.
        /// </summary>
        private int _printRowIndex;

        // Data columns: Bar | Material | N | Shape | L | UW | diameters
        private const int ColBar = 0;
        private const int ColMaterial = 1;
        private const int ColTotalN = 2;
        private const int ColShape = 3;
        private const int ColLen = 4;
        private const int ColUw = 5;
        private const int ColDia0 = 6;

        public BeamDesignerQuantitiesForm()
        {
            Text = "Beam Quantities";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(980, 560);
            MinimumSize = new Size(720, 400);
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Language 1 mirrors the window right-to-left, while RightToLeftLayout stays off so
            // docking and button positions are not mirrored.
            RightToLeft = Myglobals.TheLanguage == 1 ? RightToLeft.Yes : RightToLeft.No;
            RightToLeftLayout = false;

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersVisible = true,
                BackgroundColor = Color.White,
                EnableHeadersVisualStyles = false,
                ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText
            };
            _grid.RowHeadersWidth = 40;
            _grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _grid.RowTemplate.Height = 24;
            // Cell value errors are swallowed instead of raising the grid's error dialog.
            _grid.DataError += (s, e) => { e.ThrowException = false; };
            _grid.CellPainting += Grid_CellPainting;

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 52 };
            _totalLabel = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Left,
                Width = 320,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(8, 0, 0, 0)
            };
            _btnCopy = MakeButton("Copy");
            _btnCsv = MakeButton("CSV");
            _btnPrint = MakeButton("Print/PDF");
            _btnClose = MakeButton("Close");
            bottom.Controls.Add(_totalLabel);
            bottom.Controls.Add(_btnCopy);
            bottom.Controls.Add(_btnCsv);
            bottom.Controls.Add(_btnPrint);
            bottom.Controls.Add(_btnClose);
            // Buttons use absolute positions, so they are laid out again whenever the bottom panel
            // changes width.
            bottom.Resize += (s, e) => LayoutButtons(bottom);

            _btnCopy.Click += (s, e) =>
            {
                // Copy is gated by the same license check as CSV and print; an empty schedule
                // yields "" and nothing is put on the clipboard.
                if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
                string text = ToClipboardText();
                if (!string.IsNullOrEmpty(text)) Clipboard.SetText(text);
            };
            _btnCsv.Click += (s, e) => ExportCsv();
            _btnPrint.Click += (s, e) => PrintOrPdf();
            _btnClose.Click += (s, e) => Close();

            // The grid is added before the bottom panel so the panel claims its docked strip and
            // the filled grid takes the rest.
            Controls.Add(_grid);
            Controls.Add(bottom);
            ApplyLanguage();
            LayoutButtons(bottom);
            // Data is loaded when the form loads; RefreshData is public so the schedule can be
            // rebuilt later without reopening the window.
            Load += (s, e) => RefreshData();
        }

        private static Button MakeButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = 96,
                Height = 28,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
        }

        /// <summary>
        /// Places the buttons right to left from 12 px inside the right edge, each button's width
        /// plus 8 px apart. With a client width of 964, Close goes at x 848, then Print 744, CSV
        /// 640 and Copy 536, all at y 12.
        /// </summary>
        private void LayoutButtons(Panel bottom)
        {
            int x = bottom.ClientSize.Width - 12;
            Button[] buttons = { _btnClose, _btnPrint, _btnCsv, _btnCopy };
            for (int i = 0; i < buttons.Length; i++)
            {
                x -= buttons[i].Width + 8;
                buttons[i].Location = new Point(x, 12);
            }
        }

        /// <summary>
        /// Language 1 and 2 replace all titles; the default branch changes only the window and
        /// print captions and keeps the other button texts set by MakeButton.
        /// </summary>
        private void ApplyLanguage()
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "مواصفات قضبان الجائز";
                _btnCopy.Text = "نسخ";
                _btnCsv.Text = "CSV";
                _btnPrint.Text = "طباعة/PDF";
                _btnClose.Text = "إغلاق";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Спецификация стержней балки";
                _btnCopy.Text = "Копировать";
                _btnCsv.Text = "CSV";
                _btnPrint.Text = "Печать/PDF";
                _btnClose.Text = "Закрыть";
            }
            else
            {
                Text = "Beam Bar Schedule";
                _btnPrint.Text = "Print/PDF";
            }
        }

        public void RefreshData()
        {
            BeamDesignerForm designer;
            // With no active designer, the columns, rows, total and title are all cleared, so a
            // stale schedule is never shown and the export paths find an empty model.
            if (!BeamDesignerSession.TryGet(out designer) || designer == null)
            {
                _model = new ProjectBarScheduleModel();
                _grid.Columns.Clear();
                _grid.Rows.Clear();
                _totalLabel.Text = "";
                _beamTitle = "";
                return;
            }

            _beamTitle = ResolveBeamTitle(designer);
            _model = ProjectBarScheduleBuilder.BuildForDesigner(designer);
            // Columns must exist before FillRows, because it writes cells by column index and the
            // diameter columns come from the new model.
            BuildColumns();
            FillRows();

            // The total uses up to four decimals, so 1.23456 ton shows as 1.2346.
            if (Myglobals.TheLanguage == 1)
                _totalLabel.Text = "الوزن الكلي: " + _model.GrandTotalTon.ToString("0.####") + " طن";
            else if (Myglobals.TheLanguage == 2)
                _totalLabel.Text = "Общий вес: " + _model.GrandTotalTon.ToString("0.####") + " т";
            else
                _totalLabel.Text = "Total weight: " + _model.GrandTotalTon.ToString("0.####") + " ton";
        }

        private void BuildColumns()
        {
            _grid.Columns.Clear();
            bool ar = Myglobals.TheLanguage == 1;
            bool rus = Myglobals.TheLanguage == 2;
            _grid.Columns.Add(TextCol("bar", ar ? "القضيب" : rus ? "Стержень" : "Bar", 110));
            _grid.Columns.Add(TextCol("mat", ar ? "المادة" : rus ? "Материал" : "Material", 100));
            _grid.Columns.Add(TextCol("totN", ar ? "العدد الكلي" : rus ? "Всего" : "Total qty", 70));
            _grid.Columns.Add(TextCol("shape", ar ? "الشكل" : rus ? "Форма" : "Shape", 220));
            _grid.Columns.Add(TextCol("len", ar ? "الطول (م)" : rus ? "Длина (м)" : "Length (m)", 80));
            _grid.Columns.Add(TextCol("uw", ar ? "الوزن الطولي" : rus ? "Линейный вес" : "Unit wt", 90));
            if (_model.DiameterColumns != null)
            {
                for (int i = 0; i < _model.DiameterColumns.Count; i++)
                {
                    int d = _model.DiameterColumns[i];
                    _grid.Columns.Add(TextCol("d" + d, d.ToString(), 70));
                }
            }
            // Column 3 is the shape column, drawn by Grid_CellPainting; the padding keeps the
            // drawing off the cell border.
            if (_grid.Columns.Count > 3)
            {
                _grid.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                _grid.Columns[3].DefaultCellStyle.Padding = new Padding(2);
            }
        }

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
        /// Writes one grid row per model row, storing the model index in the row's Tag and
        /// numbering rows from 1 in the row header.
        /// </summary>
        private void FillRows()
        {
            _grid.Rows.Clear();
            if (_model == null || _model.Rows == null) return;

            for (int i = 0; i < _model.Rows.Count; i++)
            {
                ProjectBarScheduleRow r = _model.Rows[i];
                int gi = _grid.Rows.Add();
                DataGridViewRow row = _grid.Rows[gi];
                // Bar rows are 72 px tall to leave room for the shape drawing; other kinds of rows
                // are short label rows.
                row.Height = r.Kind == ProjectBarScheduleRowKind.Bar ? 72 : 26;
                row.Tag = i;

                if (r.Kind == ProjectBarScheduleRowKind.Bar)
                {
                    row.Cells[ColBar].Value = r.BarLabel;
                    row.Cells[ColMaterial].Value = r.MaterialName ?? "";
                    row.Cells[ColTotalN].Value = r.TotalCount;
                    // The formatted segment dimensions are stored as the shape cell's value, but
                    // Grid_CellPainting draws the shape instead of this text.
                    row.Cells[ColShape].Value = ProjectBarScheduleBuilder.FormatSegmentDims(r);
                    row.Cells[ColLen].Value = r.LengthM.ToString("0.###");
                    row.Cells[ColUw].Value = r.UnitWeightTonPerM.ToString("0.######");
                }
                else
                {
                    // Rows that are not bars show only their label, on a blue bold background,
                    // with all other data cells left empty.
                    for (int c = 0; c < _grid.ColumnCount; c++) row.Cells[c].Value = null;
                    row.Cells[ColBar].Value = r.BarLabel;
                    row.DefaultCellStyle.BackColor = Color.FromArgb(160, 190, 240);
                    row.DefaultCellStyle.Font = new System.Drawing.Font(_grid.Font, FontStyle.Bold);
                }

                if (_model.DiameterColumns != null)
                {
                    for (int di = 0; di < _model.DiameterColumns.Count; di++)
                    {
                        int d = _model.DiameterColumns[di];
                        double w = ProjectBarScheduleBuilder.WeightForDiameter(r, d, _model.DiameterColumns);
                        // Weights at or below 1e-12 count as zero: bar rows leave such cells
                        // blank, while other rows show "0".
                        if (w > 1e-12) row.Cells[ColDia0 + di].Value = w.ToString("0.####");
                        else if (r.Kind != ProjectBarScheduleRowKind.Bar) row.Cells[ColDia0 + di].Value = "0";
                    }
                }

                row.HeaderCell.Value = (i + 1).ToString();
            }
        }

        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only the shape column of data rows is custom-drawn; header cells (row index -1) and
            // every other cell use default painting.
            if (e.RowIndex < 0 || e.ColumnIndex != ColShape) return;
            // The grid row index is used directly as a model row index, which holds because
            // FillRows adds rows in model order.
            if (_model == null || e.RowIndex >= _model.Rows.Count) return;
            ProjectBarScheduleRow r = _model.Rows[e.RowIndex];
            if (r.Kind != ProjectBarScheduleRowKind.Bar) return;

            // Setting Handled stops the default painting, so the background, the shape drawn 2 px
            // inside the cell, and the border are drawn here in that order.
            e.Handled = true;
            e.PaintBackground(e.CellBounds, true);
            Rectangle inner = Rectangle.Inflate(e.CellBounds, -2, -2);
            ProjectBarScheduleShapeCell.Paint(e.Graphics, inner, r);
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);
        }

        /// <summary>
        /// Prefers the designer's display name and otherwise falls back to "Beam " followed by the
        /// selected beam index.
        /// </summary>
        private static string ResolveBeamTitle(BeamDesignerForm designer)
        {
            string nice = designer.SelectedBeamDisplayName;
            if (!string.IsNullOrEmpty(nice)) return nice;
            return "Beam " + designer.SelectedJaezForDesign;
        }

        /// <summary>
        /// Builds tab-separated text with a header line and one line per model row, or "" when
        /// there are no rows, which callers treat as nothing to export. The material column shown
        /// in the grid is not included.
        /// </summary>
        private string ToClipboardText()
        {
            if (_model == null || _model.Rows == null || _model.Rows.Count == 0) return "";
            var sb = new StringBuilder();
            bool ar = Myglobals.TheLanguage == 1;
            bool rus = Myglobals.TheLanguage == 2;
            sb.Append(ar ? "القضيب" : rus ? "Стержень" : "Bar").Append('\t');
            sb.Append(ar ? "العدد الكلي" : rus ? "Всего" : "Total qty").Append('\t');
            sb.Append(ar ? "الشكل" : rus ? "Форма" : "Shape").Append('\t');
            sb.Append(ar ? "الطول (م)" : rus ? "Длина (м)" : "Length (m)").Append('\t');
            sb.Append(ar ? "الوزن الطولي" : rus ? "Линейный вес" : "Unit wt");
            if (_model.DiameterColumns != null)
            {
                for (int i = 0; i < _model.DiameterColumns.Count; i++)
                    sb.Append('\t').Append(_model.DiameterColumns[i]);
            }
            sb.AppendLine();

            foreach (ProjectBarScheduleRow r in _model.Rows)
            {
                if (r.Kind == ProjectBarScheduleRowKind.Bar)
                {
                    sb.Append(r.BarLabel).Append('\t')
                      .Append(r.TotalCount).Append('\t')
                      .Append(ProjectBarScheduleBuilder.FormatSegmentDims(r)).Append('\t')
                      .Append(r.LengthM.ToString("0.###")).Append('\t')
                      .Append(r.UnitWeightTonPerM.ToString("0.######"));
                }
                else
                {
                    // A row that is not a bar gets its label plus four empty fields, so its
                    // diameter weights line up under the same headers as the bar rows.
                    sb.Append(r.BarLabel).Append('\t').Append('\t').Append('\t').Append('\t');
                }
                if (_model.DiameterColumns != null)
                {
                    for (int i = 0; i < _model.DiameterColumns.Count; i++)
                    {
                        int d = _model.DiameterColumns[i];
                        double w = ProjectBarScheduleBuilder.WeightForDiameter(r, d, _model.DiameterColumns);
                        // Unlike the grid, zero weights are always written as "0" here, so every
                        // line has the same number of fields.
                        sb.Append('\t').Append(w > 1e-12 ? w.ToString("0.####") : "0");
                    }
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void ExportCsv()
        {
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            string csv = ToClipboardText();
            if (string.IsNullOrEmpty(csv))
            {
                UiLang.MsgInfo("No quantities to export.", "لا توجد كميات للتصدير.", "Нет данных для экспорта.");
                return;
            }
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "CSV (*.csv)|*.csv";
                // The suggested file name is built from the beam title with characters that are
                // not allowed in file names replaced.
                dlg.FileName = SanitizeFileName("BeamQty_" + _beamTitle) + ".csv";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The CSV is converted from the clipboard text and written as UTF-8 with a
                // byte-order mark.
                File.WriteAllText(dlg.FileName, TabsToCsv(csv), new UTF8Encoding(true));
            }
        }

        private void PrintOrPdf()
        {
            if (!License.CanSaveOrExport()) { License.ShowExportBlocked(this); return; }
            if (_model == null || _model.Rows == null || _model.Rows.Count == 0)
            {
                UiLang.MsgInfo("No quantities to print.", "لا توجد كميات للطباعة.", "Нет данных для печати.");
                return;
            }

            // The counter is reset so the title block is drawn on the first page and printing
            // starts from the first row.
            _printRowIndex = 0;
            var doc = new PrintDocument();
            doc.DocumentName = "BeamQuantities_" + SanitizeFileName(_beamTitle);
            doc.PrintPage += Quantities_PrintPage;
            using (var preview = new PrintPreviewDialog { Document = doc, Width = 900, Height = 700 })
            {
                preview.Text = Myglobals.TheLanguage == 1 ? "معاينة الطباعة / PDF" : Myglobals.TheLanguage == 2 ? "Просмотр печати / PDF" : "Print / PDF preview";
                // Errors from the preview or printing are shown as a warning instead of being
                // thrown out of the click handler.
                try { preview.ShowDialog(this); }
                catch (Exception ex) { MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }
        }

        /// <summary>
        /// Draws as many rows as fit on one page, starting at _printRowIndex. Bar rows take 72
        /// units plus a 4-unit gap, other rows take 22 plus 4. A row that would end within 40 units
        /// of the bottom margin is deferred to the next page.
        /// </summary>
        private void Quantities_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle b = e.MarginBounds;
            float y = b.Top;
            float x = b.Left;
            var titleFont = new System.Drawing.Font("Tahoma", 14f, FontStyle.Bold);
            var headFont = new System.Drawing.Font("Tahoma", 9f, FontStyle.Bold);
            var textFont = new System.Drawing.Font("Tahoma", 9f, FontStyle.Regular);
            Brush textBrush = Brushes.Black;

            // The title, beam name and timestamp appear only on the page that starts at row 0,
            // which is the first page.
            if (_printRowIndex == 0)
            {
                string header = Myglobals.TheLanguage == 1 ? "مواصفات قضبان الجائز" : Myglobals.TheLanguage == 2 ? "Спецификация стержней балки" : "Beam Bar Schedule";
                g.DrawString(header, titleFont, textBrush, x, y);
                y += titleFont.GetHeight(g) + 4;
                if (!string.IsNullOrEmpty(_beamTitle))
                {
                    g.DrawString(_beamTitle, headFont, textBrush, x, y);
                    y += headFont.GetHeight(g) + 8;
                }
                g.DrawString(DateTime.Now.ToString("yyyy-MM-dd HH:mm"), textFont, Brushes.DimGray, x, y);
                y += textFont.GetHeight(g) + 12;
            }

            float rowH = 72;
            while (_printRowIndex < _model.Rows.Count)
            {
                ProjectBarScheduleRow r = _model.Rows[_printRowIndex];
                float h = r.Kind == ProjectBarScheduleRowKind.Bar ? rowH : 22f;
                if (y + h > b.Bottom - 40)
                {
                    e.HasMorePages = true;
                    return;
                }

                if (r.Kind == ProjectBarScheduleRowKind.Bar)
                {
                    string line = r.BarLabel + "   N=" + r.TotalCount.ToString() + "   L=" + r.LengthM.ToString("0.###") + " m   " + ProjectBarScheduleBuilder.FormatSegmentDims(r);
                    g.DrawString(line, textFont, textBrush, x, y);
                    // The shape is drawn below the text line, up to 420 units wide but no wider
                    // than the margins, in the row height left after the text.
                    Rectangle shapeRect = new Rectangle((int)x, (int)(y + textFont.GetHeight(g) + 2), Math.Min(420, b.Width), (int)(h - textFont.GetHeight(g) - 6));
                    ProjectBarScheduleShapeCell.Paint(g, shapeRect, r);
                }
                else
                {
                    // Rows that are not bars are printed as their label followed by the model's
                    // grand total.
                    g.DrawString(r.BarLabel + "   " + _model.GrandTotalTon.ToString("0.####") + " ton", headFont, textBrush, x, y);
                }
                y += h + 4;
                _printRowIndex++;
            }

            e.HasMorePages = false;
            // Resetting after the last page lets the preview render the document again, for
            // example when printing from it, starting at row 0.
            _printRowIndex = 0;
        }

        /// <summary>
        /// Converts each tab-separated line to a comma-separated one, passing every field through
        /// BeamDesignProjectSummary.Csv before joining.
        /// </summary>
        private static string TabsToCsv(string text)
        {
            var sb = new StringBuilder();
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    sb.AppendLine(string.Join(",", Array.ConvertAll(line.Split('\t'), BeamDesignProjectSummary.Csv)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// An empty or null name becomes "Beam"; otherwise each character not allowed in file names
        /// becomes '_', so "B1/2" turns into "B1_2", and the result is trimmed.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return "Beam";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Trim();
        }
    }
}
