/*
 * Lets the user pick, for each of 18 display quantities, the length and force units, an explicit
 * unit where one applies, decimal places, minimum significant figures and zero tolerance, all held
 * by the static DisplayUnits store. The constructor builds the grid and loads DisplayUnits, then
 * Fill writes one row per quantity under a grey heading row for each group. Changing a length or
 * force choice shows a preview label by briefly setting DisplayUnits and then restoring it. Reset
 * shows factory values without keeping them in the store. Only OK parses every row back into
 * DisplayUnits and saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// A modal dialog whose DialogResult becomes OK only after Ok_Click has written and saved every
    /// row.
    /// </summary>
    public class DisplayUnitsForm : Form
    {
        /// <summary>
        /// Rows are either group headings tagged "group" or quantity rows whose Tag is their
        /// DisplayQty, and the handlers use the Tag to tell them apart.
        /// </summary>
        readonly DataGridView _grid = new DataGridView();
        readonly Label _note = new Label();
        readonly Button _ok = new Button();
        readonly Button _cancel = new Button();
        readonly Button _reset = new Button();

        public DisplayUnitsForm()
        {
            Text = "Display Units";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(920, 640);
            MinimizeBox = false; MaximizeBox = false; ShowInTaskbar = false;
            Font = new Font("Tahoma", 8.25f);
            // TheLanguage value 1 selects the Arabic texts and 2 the Russian ones. Any other value
            // leaves the English texts set above.
            if (Myglobals.TheLanguage == 1) Text = "وحدات العرض";
            if (Myglobals.TheLanguage == 2) Text = "Единицы отображения";

            _grid.Dock = DockStyle.None;
            _grid.Location = new Point(8, 8);
            _grid.Size = new Size(904, 520);
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.AllowUserToResizeRows = false;
            _grid.RowHeadersVisible = false;
            _grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            _grid.MultiSelect = false;
            _grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _grid.EditMode = DataGridViewEditMode.EditOnEnter;
            // Swallowing data errors stops the grid from throwing, for example when a combo cell
            // is given a value that is not in its item list.
            _grid.DataError += delegate(object s, DataGridViewDataErrorEventArgs ev) { ev.ThrowException = false; };
            _grid.CellValueChanged += Grid_CellValueChanged;
            // Together with CellValueChanged, this makes a combo pick update the Units preview at
            // once, not only when the cell loses focus.
            _grid.CurrentCellDirtyStateChanged += Grid_CurrentCellDirtyStateChanged;
            _grid.Columns.Add(Col("item", "Item", 220, true));
            // These column types only set headers and widths. Fill replaces each row's cells, so a
            // row may hold a blank read-only text cell here instead of a combo.
            _grid.Columns.Add(new DataGridViewComboBoxColumn { Name = "length", HeaderText = "Length", FlatStyle = FlatStyle.Flat, FillWeight = 70, DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton });
            _grid.Columns.Add(new DataGridViewComboBoxColumn { Name = "force", HeaderText = "Force / Mass", FlatStyle = FlatStyle.Flat, FillWeight = 70, DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton });
            _grid.Columns.Add(new DataGridViewComboBoxColumn { Name = "unit", HeaderText = "Units", FlatStyle = FlatStyle.Flat, FillWeight = 90, DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton });
            // Decimals, min figures and tolerance are free text and are checked only when OK is
            // pressed.
            _grid.Columns.Add(Col("dec", "Decimals", 70, false));
            _grid.Columns.Add(Col("sig", "Min figures", 80, false));
            _grid.Columns.Add(Col("tol", "Zero tolerance", 90, false));
            if (Myglobals.TheLanguage == 1)
            {
                _grid.Columns[0].HeaderText = "البند"; _grid.Columns[1].HeaderText = "الطول"; _grid.Columns[2].HeaderText = "قوة / كتلة";
                _grid.Columns[3].HeaderText = "الوحدة"; _grid.Columns[4].HeaderText = "الخانات"; _grid.Columns[5].HeaderText = "أرقام معنوية"; _grid.Columns[6].HeaderText = "تسامح الصفر";
            }
            if (Myglobals.TheLanguage == 2)
            {
                _grid.Columns[0].HeaderText = "Величина"; _grid.Columns[1].HeaderText = "Длина"; _grid.Columns[2].HeaderText = "Сила / масса";
                _grid.Columns[3].HeaderText = "Единица"; _grid.Columns[4].HeaderText = "Знаки"; _grid.Columns[5].HeaderText = "Знач. цифры"; _grid.Columns[6].HeaderText = "Допуск нуля";
            }

            _note.Location = new Point(8, 534); _note.Size = new Size(904, 48);
            _note.Text = "These settings change input boxes and result text only. Analysis values stay in the current internal units. A row left at its default keeps today's numbers.";
            if (Myglobals.TheLanguage == 1) _note.Text = "هذه الإعدادات تغيّر حقول الإدخال ونص النتائج فقط. قيم التحليل تبقى بوحداتها الداخلية. البند الذي يبقى على الافتراضي يحافظ على الأرقام الحالية. مصمم المقاطع غير مشمول.";
            if (Myglobals.TheLanguage == 2) _note.Text = "Меняются только поля ввода и подписи результатов. Расчёт хранится во внутренних единицах. Строка по умолчанию сохраняет текущие числа. Редактор сечений не затронут.";

            _reset.Text = "Reset"; _ok.Text = "OK"; _cancel.Text = "Cancel";
            if (Myglobals.TheLanguage == 1) { _reset.Text = "افتراضي"; _ok.Text = "موافق"; _cancel.Text = "إلغاء"; }
            if (Myglobals.TheLanguage == 2) { _reset.Text = "Сброс"; _ok.Text = "ОК"; _cancel.Text = "Отмена"; }
            _reset.SetBounds(8, 596, 100, 28);
            _cancel.SetBounds(710, 596, 90, 28);
            _ok.SetBounds(810, 596, 90, 28);
            // With None, the dialog stays open when a row fails to parse. Ok_Click sets OK itself
            // after saving.
            _ok.DialogResult = DialogResult.None;
            _cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _ok; CancelButton = _cancel;
            _ok.Click += Ok_Click; _reset.Click += Reset_Click;
            Controls.Add(_grid); Controls.Add(_note); Controls.Add(_reset); Controls.Add(_cancel); Controls.Add(_ok);

            // The store must be loaded before Fill reads the current values from it.
            DisplayUnits.EnsureLoaded();
            Fill();
        }

        static DataGridViewTextBoxColumn Col(string name, string header, int weight, bool readOnly)
        {
            return new DataGridViewTextBoxColumn { Name = name, HeaderText = header, FillWeight = weight, ReadOnly = readOnly, SortMode = DataGridViewColumnSortMode.NotSortable };
        }

        /// <summary>
        /// Rebuilds every row from the current DisplayUnits values, so it serves both the first
        /// display and Reset.
        /// </summary>
        void Fill()
        {
            _grid.Rows.Clear();
            string group = null;
            // A heading row is added whenever the group differs from the previous quantity's
            // group. Quantities of one group must therefore be adjacent in DisplayQty order, or
            // their heading appears again.
            for (int i = 0; i < 18; i++)
            {
                DisplayQty q = (DisplayQty)i;
                if (DisplayUnits.Group(q) != group)
                {
                    group = DisplayUnits.Group(q);
                    int gi = _grid.Rows.Add(); DataGridViewRow gr = _grid.Rows[gi];
                    gr.Tag = "group"; gr.ReadOnly = true;
                    // The heading's cells become plain text cells so that no combo boxes show in
                    // that row.
                    for (int c = 0; c < gr.Cells.Count; c++) PutCell(gr, c, new DataGridViewTextBoxCell());
                    gr.Cells[0].Value = group;
                    gr.DefaultCellStyle.BackColor = Color.FromArgb(220, 220, 220);
                    gr.DefaultCellStyle.Font = new Font(Font, FontStyle.Bold);
                }
                int ri = _grid.Rows.Add(); DataGridViewRow row = _grid.Rows[ri];
                row.Tag = q;
                row.Cells[0].Value = DisplayUnits.Name(q); row.Cells[0].ReadOnly = true;
                // A quantity that does not use length gets an empty choice list, which PutCombo
                // turns into a blank read-only cell.
                PutCombo(row, 1, DisplayUnits.UsesLength(q) ? DisplayUnits.LengthChoices() : new string[0], DisplayUnits.LengthUnit(q));
                PutCombo(row, 2, DisplayUnits.Column2Choices(q), DisplayUnits.ForceUnit(q));
                // A non-explicit quantity shows its derived label as read-only text, which
                // Grid_CellValueChanged refreshes.
                if (DisplayUnits.IsExplicit(q)) PutCombo(row, 3, DisplayUnits.ExplicitChoices(q), DisplayUnits.ExplicitUnit(q));
                else { row.Cells[3].Value = DisplayUnits.Label(q); row.Cells[3].ReadOnly = true; }
                row.Cells[4].Value = DisplayUnits.Decimals(q).ToString(System.Globalization.CultureInfo.InvariantCulture);
                row.Cells[5].Value = DisplayUnits.MinSig(q).ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Tolerance is shown in scientific form with invariant culture, so 0.001 becomes
                // "1E-3".
                row.Cells[6].Value = DisplayUnits.ZeroTol(q).ToString("0.#####E+0", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds a combo cell from the given choices. A stored value that is not among them falls
        /// back to the first choice, and OK would then save that choice.
        /// </summary>
        static void PutCombo(DataGridViewRow row, int col, string[] choices, string selected)
        {
            if (choices == null || choices.Length == 0)
            {
                PutCell(row, col, new DataGridViewTextBoxCell { Value = "" });
                row.Cells[col].ReadOnly = true;
                return;
            }
            DataGridViewComboBoxCell c = new DataGridViewComboBoxCell();
            c.FlatStyle = FlatStyle.Flat; c.DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton;
            for (int i = 0; i < choices.Length; i++) c.Items.Add(choices[i]);
            if (c.Items.Contains(selected)) c.Value = selected; else if (c.Items.Count > 0) c.Value = c.Items[0];
            PutCell(row, col, c);
        }

        /// <summary>
        /// Replaces the cell at col. Mono's cell collection setter inserts the new cell instead,
        /// so the displaced one after it is removed there.
        /// </summary>
        static void PutCell(DataGridViewRow row, int col, DataGridViewCell cell)
        {
            int count = row.Cells.Count;
            row.Cells[col] = cell;
            // Example: a row of 7 cells set at index 2 grows to 8 if the cell was inserted, and
            // the old cell, now at index 3, is removed. Where the setter replaces, the count stays
            // 7 and nothing is removed.
            if (row.Cells.Count > count) row.Cells.RemoveAt(col + 1);
        }

        void Grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing on each dirty change raises CellValueChanged as soon as a combo item is
            // picked.
            if (_grid.IsCurrentCellDirty) _grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Column-header events (row index -1) and heading rows are ignored. Only length and
            // force edits affect the label, and explicit rows keep their own combo.
            if (e.RowIndex < 0) return;
            DataGridViewRow row = _grid.Rows[e.RowIndex];
            if (!(row.Tag is DisplayQty)) return;
            if (e.ColumnIndex != 1 && e.ColumnIndex != 2) return;
            if (DisplayUnits.IsExplicit((DisplayQty)row.Tag)) return;
            // Convert.ToString gives an empty string for a null cell value.
            string length = Convert.ToString(row.Cells[1].Value);
            string force = Convert.ToString(row.Cells[2].Value);
            row.Cells[3].Value = PreviewLabel((DisplayQty)row.Tag, length, force);
        }

        /// <summary>
        /// Computes the label for unsaved choices by setting them in DisplayUnits and reading
        /// Label. It then writes back all six previous values, so the store is left as it was.
        /// </summary>
        static string PreviewLabel(DisplayQty q, string length, string force)
        {
            string oldLen = DisplayUnits.LengthUnit(q);
            string oldForce = DisplayUnits.ForceUnit(q);
            string oldUnit = DisplayUnits.ExplicitUnit(q);
            int oldDec = DisplayUnits.Decimals(q);
            int oldSig = DisplayUnits.MinSig(q);
            double oldTol = DisplayUnits.ZeroTol(q);
            DisplayUnits.Set(q, length, force, oldUnit, oldDec, oldSig, oldTol);
            string label = DisplayUnits.Label(q);
            // Restoring must follow the read; without it a preview would stay in the store even
            // after Cancel.
            DisplayUnits.Set(q, oldLen, oldForce, oldUnit, oldDec, oldSig, oldTol);
            return label;
        }

        void Reset_Click(object sender, EventArgs e)
        {
            // The previous values are put back after the refill, so only OK applies the reset rows.
            string[] len = new string[18], force = new string[18], unit = new string[18];
            int[] dec = new int[18], sig = new int[18];
            double[] tol = new double[18];
            // Snapshots all 18 quantities before ResetFactory overwrites them.
            for (int i = 0; i < 18; i++)
            {
                DisplayQty q = (DisplayQty)i;
                len[i] = DisplayUnits.LengthUnit(q); force[i] = DisplayUnits.ForceUnit(q); unit[i] = DisplayUnits.ExplicitUnit(q);
                dec[i] = DisplayUnits.Decimals(q); sig[i] = DisplayUnits.MinSig(q); tol[i] = DisplayUnits.ZeroTol(q);
            }
            DisplayUnits.ResetFactory();
            // Fill copies the factory values into the grid while they are still in the store.
            Fill();
            // The store gets the snapshot back, so Cancel after Reset leaves the settings as they
            // were.
            for (int i = 0; i < 18; i++) DisplayUnits.Set((DisplayQty)i, len[i], force[i], unit[i], dec[i], sig[i], tol[i]);
        }

        /// <summary>
        /// Walks the quantity rows in grid order, parsing and applying each one. At the first
        /// unparseable cell it shows that quantity's name and returns without saving, leaving the
        /// dialog open; rows before it have already been passed to Set.
        /// </summary>
        void Ok_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < _grid.Rows.Count; i++)
            {
                DataGridViewRow row = _grid.Rows[i];
                if (!(row.Tag is DisplayQty)) continue;
                DisplayQty q = (DisplayQty)row.Tag;
                int dec, sig;
                // Invariant culture is tried first, then the current culture, so a value typed in
                // either form is accepted.
                if (!(int.TryParse(Convert.ToString(row.Cells[4].Value), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out dec)
                      || int.TryParse(Convert.ToString(row.Cells[4].Value), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out dec))) { MessageBox.Show(DisplayUnits.Name(q)); return; }
                if (!(int.TryParse(Convert.ToString(row.Cells[5].Value), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out sig)
                      || int.TryParse(Convert.ToString(row.Cells[5].Value), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture, out sig))) { MessageBox.Show(DisplayUnits.Name(q)); return; }
                double tol;
                // With NumberStyles.Float the invariant parse rejects "0,001". Where the current
                // culture uses a decimal comma, the second parse reads it as 0.001.
                if (!(double.TryParse(Convert.ToString(row.Cells[6].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tol)
                      || double.TryParse(Convert.ToString(row.Cells[6].Value), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out tol))) { MessageBox.Show(DisplayUnits.Name(q)); return; }
                // Column 3 holds either the chosen explicit unit or, for non-explicit rows, the
                // derived label text. Either one is passed as the explicit unit.
                DisplayUnits.Set(q, Convert.ToString(row.Cells[1].Value), Convert.ToString(row.Cells[2].Value), Convert.ToString(row.Cells[3].Value), dec, sig, tol);
            }
            // Save runs once, after every row has been set.
            DisplayUnits.Save();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
