using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Define > Grid Systems: the X and Y grid lines of the plan by ID and ordinate. OK stores them
    /// where the drawing code reads them: grid lines 1..GridLine.OnX are the X lines and the next
    /// GridLine.OnY the Y lines, each sorted by ordinate. An X line runs over the Y ordinates and a
    /// Y line over the X ordinates. The grid points and elevations are then built again, so there
    /// is one elevation along each grid line.
    /// </summary>
    public class GridSystemsForm : Form
    {
        readonly DataGridView xGrid = NewGrid(new Point(12, 32));
        readonly DataGridView yGrid = NewGrid(new Point(232, 32));

        public GridSystemsForm()
        {
            Text = UiLang.T("Grid Systems", "أنظمة الشبكة", "Системы сеток");
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(452, 300);
            Font = new Font("Tahoma", 8.25f);

            Label xLabel = new Label { Text = UiLang.T("X Grid Data", "بيانات شبكة X", "Сетка по X"), Location = new Point(12, 12), AutoSize = true };
            Label yLabel = new Label { Text = UiLang.T("Y Grid Data", "بيانات شبكة Y", "Сетка по Y"), Location = new Point(232, 12), AutoSize = true };
            Button ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), Location = new Point(244, 264), Size = new Size(92, 26) };
            Button cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel, Location = new Point(348, 264), Size = new Size(92, 26) };
            ok.Click += (s, e) =>
            {
                string error = Store();
                if (error != null) UiLang.MsgError(error, error, error);
                else DialogResult = DialogResult.OK;
            };

            Button etabs = new Button { Text = UiLang.T("Copy for ETABS", "نسخ إلى ETABS", "Копировать для ETABS"), Location = new Point(12, 264), Size = new Size(120, 26) };
            etabs.Click += (s, e) =>
            {
                string error;
                var xs = ReadRows(xGrid, out error);
                var ys = xs == null ? null : ReadRows(yGrid, out error);
                if (ys == null) { UiLang.MsgError(error, error, error); return; }
                EtabsGridClipboard.Copy("G1", xs.Select(r => new EtabsGridInput { Kind = 0, Id = r.Key, X1 = r.Value })
                    .Concat(ys.Select(r => new EtabsGridInput { Kind = 1, Id = r.Key, Y1 = r.Value })).ToList());
            };

            Controls.AddRange(new Control[] { xLabel, yLabel, xGrid, yGrid, ok, cancel, etabs });
            AcceptButton = ok;
            CancelButton = cancel;

            for (int i = 1; i <= GridLine.OnX; i++)
            {
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i);
                xGrid.Rows.Add(gl.Name, gl.X1Real.ToString(CultureInfo.CurrentCulture));
            }
            for (int i = GridLine.OnX + 1; i <= GridLine.OnX + GridLine.OnY; i++)
            {
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i);
                yGrid.Rows.Add(gl.Name, gl.Y1Real.ToString(CultureInfo.CurrentCulture));
            }
        }

        static DataGridView NewGrid(Point location)
        {
            DataGridView grid = new DataGridView
            {
                Location = location,
                Size = new Size(208, 220),
                AllowUserToAddRows = true,
                RowHeadersVisible = false,
                BackgroundColor = Color.White,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add("ID", UiLang.T("Grid ID", "معرف المحور", "Ось"));
            grid.Columns.Add("Ordinate", UiLang.T("Ordinate (m)", "الإحداثي (م)", "Координата (м)"));
            return grid;
        }

        /// <summary>
        /// The filled rows of a table as (ID, ordinate), sorted by ordinate; null with the reason
        /// when an ID or ordinate is missing or not a number, or an ordinate repeats.
        /// </summary>
        static List<KeyValuePair<string, double>> ReadRows(DataGridView grid, out string error)
        {
            error = null;
            var rows = new List<KeyValuePair<string, double>>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow) continue;
                string id = Convert.ToString(row.Cells[0].Value, CultureInfo.CurrentCulture)?.Trim() ?? "";
                string ordinate = Convert.ToString(row.Cells[1].Value, CultureInfo.CurrentCulture) ?? "";
                if (id.Length == 0 && ordinate.Trim().Length == 0) continue;
                double value;
                if (id.Length == 0 || !AmsProjectFileIO.TryParseFileDouble(ordinate, out value))
                {
                    error = UiLang.EmptyValues;
                    return null;
                }
                if (rows.Any(r => r.Value == value))
                {
                    error = UiLang.DuplicateValues;
                    return null;
                }
                rows.Add(new KeyValuePair<string, double>(id, value));
            }
            return rows.OrderBy(r => r.Value).ToList();
        }

        /// <summary>Stores the lines of both tables; the reason when they are refused, otherwise null.</summary>
        string Store()
        {
            string error;
            var xs = ReadRows(xGrid, out error);
            if (xs == null) return error;
            var ys = ReadRows(yGrid, out error);
            if (ys == null) return error;
            if (xs.Concat(ys).GroupBy(r => r.Key, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                return UiLang.DuplicateValues;

            double yMin = ys.Count > 0 ? ys[0].Value : 0, yMax = ys.Count > 0 ? ys[ys.Count - 1].Value : 0;
            double xMin = xs.Count > 0 ? xs[0].Value : 0, xMax = xs.Count > 0 ? xs[xs.Count - 1].Value : 0;
            for (int i = 0; i < xs.Count + ys.Count; i++)
            {
                bool isX = i < xs.Count;
                var lines = isX ? xs : ys;
                int k = isX ? i : i - xs.Count;
                double at = lines[k].Value;
                StructuralGridLine gl = GridStoreAccess.EnsureGridLine(i + 1);
                gl.XOrY = isX ? 1 : 2;
                gl.Name = lines[k].Key;
                // The spacing to the next line, which the plan writes between the two.
                gl.Distance = k + 1 < lines.Count ? lines[k + 1].Value - at : 0;
                gl.X1Real = isX ? at : xMin;
                gl.Y1Real = isX ? yMin : at;
                gl.X2Real = isX ? at : xMax;
                gl.Y2Real = isX ? yMax : at;
                gl.Visible = 0;
            }
            GridLine.OnX = xs.Count;
            GridLine.OnY = ys.Count;
            GridLine.OnXY = 0;
            GridStoreAccess.MarkDirty();
            // Defined grids are shown, whatever the display options kept from an earlier run say.
            Myglobals.ShowGrid = 1;
            new DROWcls().CalculateGridPointReal();
            Myglobals.TheFileIsChanged = 1;
            return null;
        }
    }
}
