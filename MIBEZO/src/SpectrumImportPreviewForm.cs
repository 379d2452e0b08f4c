/*
 * Builds a modal dialog in code: a top info label, a read-only three-column grid of the first 500
 * pairs, and a bottom panel with OK and Cancel. The constructor fills Periods and Accelerations
 * whichever button later closes the form, so only the DialogResult tells whether the rows were
 * accepted. Both buttons close the form through their DialogResult values; the panel's Resize
 * handler is the only event code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Modal preview of an imported response spectrum. <see cref="Periods"/> / <see cref="Accelerations"/>
    /// hold the previewed rows (at most 500).
    /// </summary>
    public class SpectrumImportPreviewForm : Form
    {
        private readonly DataGridView _grid;

        public List<double> Periods { get; private set; }
        public List<double> Accelerations { get; private set; }

        /// <summary>
        /// sa must hold at least as many items as the first min(t.Count, 500) indices of t, or the
        /// indexing below throws.
        /// </summary>
        public SpectrumImportPreviewForm(IList<double> t, IList<double> sa, string sourceName)
        {
            Periods = new List<double>();
            Accelerations = new List<double>();
            Text = string.IsNullOrEmpty(sourceName) ? "Import Preview" : "Import Preview — " + sourceName;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = true;
            ClientSize = new Size(420, 380);
            MinimumSize = new Size(360, 280);

            var info = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Top,
                Height = 36,
                Padding = new Padding(8, 8, 8, 0),
                Text = Myglobals.TheLanguage == 1
                    ? "معاينة: " + t.Count + " نقطة — وافق للتطبيق أو ألغِ."
                    : "Preview: " + t.Count + " points — OK to apply, Cancel to discard."
            };

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect
            };
            _grid.Columns.Add("n", "#");
            _grid.Columns.Add("T", "T");
            _grid.Columns.Add("Sa", "Sa");
            // The weights 20/40/40 give the row-number column a fifth of the grid width.
            _grid.Columns[0].FillWeight = 20;
            _grid.Columns[1].FillWeight = 40;
            _grid.Columns[2].FillWeight = 40;

            int n = Math.Min(t.Count, 500);
            for (int i = 0; i < n; i++)
                _grid.Rows.Add(i + 1, Math.Round(t[i], 6), Math.Round(sa[i], 6));

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            var ok = new Button
            {
                Text = Myglobals.TheLanguage == 1 ? "موافق" : "Ok",
                DialogResult = DialogResult.OK,
                Size = new Size(72, 23),
                UseVisualStyleBackColor = true,
                Anchor = AnchorStyles.Right
            };
            var cancel = new Button
            {
                Text = Myglobals.TheLanguage == 1 ? "إلغاء" : "Cancel",
                DialogResult = DialogResult.Cancel,
                Size = new Size(72, 23),
                UseVisualStyleBackColor = true,
                Anchor = AnchorStyles.Right
            };
            // Initial positions come from the panel's undocked width, and the Resize handler keeps
            // Cancel 80 px from the right edge. OK sits 176 px from that edge, which leaves a 24
            // px gap between the 72 px buttons.
            cancel.Location = new Point(bottom.Width - 80, 10);
            ok.Location = new Point(bottom.Width - 176, 10);
            bottom.Resize += (s, e) =>
            {
                cancel.Location = new Point(bottom.ClientSize.Width - 80, 10);
                ok.Location = new Point(bottom.ClientSize.Width - 176, 10);
            };
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);

            // Docked controls are laid out from the last added to the first, so info and bottom
            // claim their edges before the Fill grid takes the rest.
            Controls.Add(_grid);
            Controls.Add(bottom);
            Controls.Add(info);
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;

            // These are the same first n pairs as in the grid, copied unrounded.
            for (int i = 0; i < n; i++)
            {
                Periods.Add(t[i]);
                Accelerations.Add(sa[i]);
            }
        }
    }
}
