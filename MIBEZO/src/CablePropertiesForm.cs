/*
 * Dialog that edits one existing cable's section, definition mode, value and end, or, on the first
 * "new cables" entry, the defaults that CableUi keeps for new cables. Because entry 0 is reserved,
 * the cable combo's index equals the cable number. Choosing an entry runs LoadSelected, which
 * fills every field, highlights the cable and refreshes the views. Apply validates the value and
 * section, then either stores defaults or calls CableUi.Apply and rebuilds the list. A value in T
 * mode is shown divided by 1000 and multiplied back when read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// نافذة خصائص الكبلات.
    /// </summary>
    public sealed class CablePropertiesForm : Form
    {
        private readonly ComboBox cboCable = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 330 };
        private readonly ComboBox cboSection = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 330 };
        private readonly Label lblSecInfo = new Label { AutoSize = true, ForeColor = Color.DimGray };
        private readonly RadioButton rbL = new RadioButton { AutoSize = true };
        private readonly RadioButton rbT = new RadioButton { AutoSize = true };
        private readonly RadioButton rbS = new RadioButton { AutoSize = true };
        private readonly TextBox txtValue = new TextBox { Width = 120 };
        private readonly ComboBox cboEnd = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly Label lblCable = new Label { AutoSize = true };
        private readonly Label lblSection = new Label { AutoSize = true };
        private readonly Label lblMode = new Label { AutoSize = true };
        private readonly Label lblValue = new Label { AutoSize = true };
        private readonly Label lblEnd = new Label { AutoSize = true };
        private readonly Label lblChord = new Label { AutoSize = true, ForeColor = Color.DimGray };
        private readonly Button btnApply = new Button();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();
        private readonly Button btnDelete = new Button();
        /// <summary>
        /// Set only while Fill rebuilds the item lists, so LoadSelected ignores selection changes
        /// raised during the rebuild.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator in the value box regardless of
        /// system locale; ReadValue also turns ',' into '.'.
        /// </summary>
        private static readonly System.Globalization.CultureInfo ci =
            System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// The parameterless form opens on the "new cables" entry.
        /// </summary>
        public CablePropertiesForm() : this(0) { }

        public CablePropertiesForm(int selectCable)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(470, 300);
            Font = new Font("Tahoma", 8.25f);
            // When Myglobals.TheLanguage is 1 the whole layout is mirrored right-to-left.
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }

            // y advances row by row; labels sit 3 px lower to line up with the text of the boxes
            // beside them.
            int y = 12;
            Place(lblCable, 12, y + 3); Place(cboCable, 125, y); y += 32;
            Place(lblSection, 12, y + 3); Place(cboSection, 125, y); y += 24;
            Place(lblSecInfo, 125, y); y += 22;
            Place(lblMode, 12, y);
            Place(rbL, 125, y); y += 22;
            Place(rbT, 125, y); y += 22;
            Place(rbS, 125, y); y += 28;
            Place(lblValue, 12, y + 3); Place(txtValue, 125, y);
            Place(lblChord, 255, y + 3); y += 28;
            Place(lblEnd, 12, y + 3); Place(cboEnd, 125, y); y += 40;
            btnDelete.SetBounds(12, y, 100, 25);
            btnOk.SetBounds(200, y, 80, 25);
            btnApply.SetBounds(285, y, 80, 25);
            btnCancel.SetBounds(370, y, 80, 25);
            Controls.AddRange(new Control[] { btnDelete, btnOk, btnApply, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            // Cancel closes through DialogResult, while OK closes only after DoApply succeeds, so
            // a rejected value keeps the dialog open.
            btnCancel.DialogResult = DialogResult.Cancel;

            ApplyLanguage();
            cboCable.SelectedIndexChanged += delegate { LoadSelected(); };
            cboSection.SelectedIndexChanged += delegate
            {
                lblSecInfo.Text = cboSection.SelectedItem == null ? ""
                    : CableUi.SectionLabel((string)cboSection.SelectedItem);
            };
            rbL.CheckedChanged += delegate { ModeChanged(); };
            rbT.CheckedChanged += delegate { ModeChanged(); };
            rbS.CheckedChanged += delegate { ModeChanged(); };
            btnApply.Click += delegate { DoApply(); };
            btnOk.Click += delegate
            {
                if (DoApply()) { DialogResult = DialogResult.OK; Close(); }
            };
            btnDelete.Click += delegate { DoDelete(); };
            FormClosed += delegate { CableUi.Highlight = 0; };
            // Fill runs last, after the handlers are attached, so the initial entry loads through
            // LoadSelected.
            Fill(selectCable);
        }

        private void Place(Control c, int x, int y) { c.Location = new Point(x, y); Controls.Add(c); }

        public void ApplyLanguage()
        {
            Text = CableUi.TxtCableProps.TrimEnd('.');
            lblCable.Text = CableUi.TxtCable;
            lblSection.Text = CableUi.TxtSection;
            lblMode.Text = CableUi.TxtDefineBy;
            rbT.Text = CableUi.TxtModeT;
            rbS.Text = CableUi.TxtModeS;
            lblValue.Text = CableUi.TxtValue;
            lblEnd.Text = CableUi.TxtEnd;
            btnApply.Text = UiLang.Apply;
            btnOk.Text = UiLang.Ok;
            btnCancel.Text = UiLang.Cancel;
            btnDelete.Text = CableUi.TxtDelete;
            // Clearing the items resets the selection, so the end index is saved and put back; -1
            // (none) becomes 0.
            int i = cboEnd.SelectedIndex;
            cboEnd.Items.Clear();
            cboEnd.Items.Add(CableUi.TxtEndI);
            cboEnd.Items.Add(CableUi.TxtEndJ);
            cboEnd.SelectedIndex = i < 0 ? 0 : i;
            rbL.Text = SelectedCable() == 0 ? CableUi.TxtModeLNew : CableUi.TxtModeL;
        }

        /// <summary>0 عند «كبلات جديدة» وإلا الفهرس المباشر 1..N.</summary>
        public int SelectedCable()
        {
            // Index 0 is "new cables" and -1 means nothing chosen; both return 0, and any other
            // index is the cable number 1..N.
            return cboCable.SelectedIndex <= 0 ? 0 : cboCable.SelectedIndex;
        }

        private void Fill(int select)
        {
            loading = true;
            cboCable.Items.Clear();
            cboCable.Items.Add(CableUi.TxtNewCables);
            var ds = CableStore.All();
            for (int i = 0; i < ds.Count; i++)
                cboCable.Items.Add(CableUi.CableLabel(i + 1, ds[i]));
            cboSection.Items.Clear();
            foreach (string s in CableUi.CableSections()) cboSection.Items.Add(s);
            loading = false;
            // A requested index outside the list falls back to the "new cables" entry.
            cboCable.SelectedIndex = (select >= 0 && select < cboCable.Items.Count)
                ? select : 0;
            // Called explicitly so the fields load even when the index did not change and no
            // selection event fired.
            LoadSelected();
        }

        /// <summary>
        /// Case-insensitive match where the last match wins; an unknown name selects the first
        /// item, and an empty list leaves -1.
        /// </summary>
        private void SelectSection(string s)
        {
            int idx = -1;
            for (int i = 0; i < cboSection.Items.Count; i++)
                if (string.Equals((string)cboSection.Items[i], s, StringComparison.OrdinalIgnoreCase)) idx = i;
            if (idx < 0 && cboSection.Items.Count > 0) idx = 0;
            cboSection.SelectedIndex = idx;
        }

        private void LoadSelected()
        {
            if (loading) return;
            int ci_ = SelectedCable();
            CableUi.Highlight = ci_;
            char mode; double value; int end; string sec;
            if (ci_ == 0)
            {
                sec = CableUi.FirstSection(); mode = CableUi.DefaultMode;
                value = CableUi.DefaultValue; end = CableUi.DefaultEnd;
                lblChord.Text = "";
            }
            else
            {
                var d = CableStore.Get(ci_);
                sec = d.Section; mode = d.Mode;
                end = d.End;
                // L mode shows the cable's L0 field, while T and S modes show its Value field.
                value = mode == 'L' ? d.L0 : d.Value;
                lblChord.Text = CableUi.TxtChord + " = "
                    + CableUi.Chord(d).ToString("0.0000", ci) + " m";
            }
            SelectSection(sec);
            rbL.Text = ci_ == 0 ? CableUi.TxtModeLNew : CableUi.TxtModeL;
            rbT.Checked = mode == 'T';
            rbS.Checked = mode == 'S';
            // Any mode other than T or S checks the L button, so an unexpected mode character
            // behaves as L.
            rbL.Checked = mode != 'T' && mode != 'S';
            // T values are shown in thousandths, so a stored 25000 reads "25"; L mode on the "new
            // cables" entry shows an empty box.
            txtValue.Text = mode == 'T' ? (value / 1000.0).ToString("0.######", ci)
                : (mode == 'L' && ci_ == 0) ? "" : value.ToString("0.######", ci);
            cboEnd.SelectedIndex = end == 1 ? 1 : 0;
            ModeChanged();
            // Failures while refreshing the views are ignored so that loading the fields still
            // completes.
            try { CableUi.RefreshViews(); } catch { }
        }

        private void ModeChanged()
        {
            // The end choice is enabled only in T mode, and the value box is disabled only for L
            // mode on the "new cables" entry.
            cboEnd.Enabled = rbT.Checked;
            txtValue.Enabled = !rbL.Checked || SelectedCable() != 0;
        }

        public char Mode() { return rbT.Checked ? 'T' : rbS.Checked ? 'S' : 'L'; }

        /// <summary>
        /// L mode for new cables needs no value and succeeds with 0. Otherwise zero, negative or
        /// unparsable text is rejected; e.g. "1,5" reads 1.5, and in T mode becomes 1500.
        /// </summary>
        private bool ReadValue(out double v)
        {
            v = 0;
            if (Mode() == 'L' && SelectedCable() == 0) return true;
            string s = (txtValue.Text ?? "").Trim().Replace(',', '.');
            if (!double.TryParse(s, System.Globalization.NumberStyles.Float, ci, out v)
                || v <= 0) return false;
            if (Mode() == 'T') v = v * 1000.0;
            return true;
        }

        private bool DoApply()
        {
            double v;
            if (!ReadValue(out v)) { Warn(CableUi.TxtBadValue); return false; }
            string sec = cboSection.SelectedItem as string;
            if (string.IsNullOrEmpty(sec)) { Warn(CableUi.TxtNoSection); return false; }
            int ci = SelectedCable();
            // For new cables, only the defaults in CableUi change; the section must have
            // properties in CableStore, and S mode also needs a positive w.
            if (ci == 0)
            {
                double e, w;
                if (!CableStore.Props(sec, out e, out w)) { Warn(CableUi.TxtNoSection); return false; }
                if (Mode() == 'S' && !(w > 0)) { Warn(CableUi.TxtNeedW); return false; }
                CableUi.DefaultSection = sec;
                CableUi.DefaultMode = Mode();
                CableUi.DefaultValue = v;
                CableUi.DefaultEnd = cboEnd.SelectedIndex == 1 ? 1 : 0;
                return true;
            }
            string err;
            if (!CableUi.Apply(ci, sec, Mode(), v, cboEnd.SelectedIndex == 1 ? 1 : 0, out err))
            { Warn(err); return false; }
            // Fill rebuilds the labels and reselects the edited cable, which reloads its stored
            // values.
            Fill(ci);
            CableUi.RefreshViews();
            return true;
        }

        private void DoDelete()
        {
            int ci = SelectedCable();
            if (ci == 0) return;
            string err;
            // After a successful delete, orphan joints are removed and the dialog returns to the
            // "new cables" entry.
            if (!CableUi.Delete(ci, out err)) Warn(err);
            else
            {
                CableUi.RemoveOrphanJointsAfterCableEdit();
                Fill(0); CableUi.RefreshViews();
            }
        }

        private static void Warn(string m)
        {
            // The same message goes in all three language slots, and any failure to show it is
            // swallowed.
            try { UiLang.MsgWarn(m, m, m); } catch { /* no GUI */ }
        }
    }
}
