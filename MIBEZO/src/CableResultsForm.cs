/*
 * Lists per-cable results for a chosen load case or combination. The constructor collects case
 * names and then combination names from CableResults into a list that runs parallel to the combo
 * items. It preselects the case the views currently display and fills the rows from
 * CableUi.ResultRows. Selecting a row highlights cable number row index + 1 in the views, and
 * closing clears the highlight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// نتائج الكبلات.
    /// </summary>
    public sealed class CableResultsForm : Form
    {
        private readonly ComboBox cboCase = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList, Width = 300,
            Location = new Point(110, 10)
        };
        private readonly Label lblCase = new Label { AutoSize = true, Location = new Point(12, 13) };
        private readonly ListView lv = new ListView
        {
            View = View.Details, FullRowSelect = true, GridLines = true,
            Location = new Point(12, 42), Size = new Size(640, 260),
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly TextBox txtWarn = new TextBox
        {
            Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
            Location = new Point(12, 308), Size = new Size(640, 60),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly Button btnClose = new Button
        {
            Size = new Size(80, 25), Location = new Point(572, 374),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Right
        };
        /// <summary>
        /// Key is the name and Value is true for a combination; entries stay in combo order, so
        /// SelectedIndex indexes both.
        /// </summary>
        private readonly List<KeyValuePair<string, bool>> cases =
            new List<KeyValuePair<string, bool>>();

        public CableResultsForm()
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(664, 408);
            Font = new Font("Tahoma", 8.25f);
            MinimizeBox = false;
            if (Myglobals.TheLanguage == 1)
            {
                RightToLeft = RightToLeft.Yes;
                RightToLeftLayout = true;
            }
            Controls.AddRange(new Control[] { lblCase, cboCase, lv, txtWarn, btnClose });
            btnClose.Click += delegate { Close(); };
            CancelButton = btnClose;
            cboCase.SelectedIndexChanged += delegate { FillRows(); };
            lv.SelectedIndexChanged += delegate
            {
                // Only the first selected row is used; with no selection the highlight is cleared
                // to 0.
                CableUi.Highlight = lv.SelectedIndices.Count > 0 ? lv.SelectedIndices[0] + 1 : 0;
                try { CableUi.RefreshViews(); } catch { }
            };
            FormClosed += delegate { CableUi.Highlight = 0; };

            ApplyLanguage();
            string cn; bool cc;
            foreach (string n in CableResults.Names(false)) cases.Add(new KeyValuePair<string, bool>(n, false));
            foreach (string n in CableResults.Names(true)) cases.Add(new KeyValuePair<string, bool>(n, true));
            foreach (var c in cases) cboCase.Items.Add(c.Value
                ? c.Key + T(" (combination)", " (تركيبة)", " (сочетание)") : c.Key);
            int sel = 0;
            // Both name and combination flag must match, since a case and a combination can share
            // a name; with no match the first entry stays selected.
            if (CableUi.DisplayedCase(out cn, out cc))
                for (int i = 0; i < cases.Count; i++)
                    if (cases[i].Key == cn && cases[i].Value == cc) sel = i;
            // With no cases no selection event fires, so FillRows is called directly to show the
            // no-results row.
            if (cases.Count > 0) cboCase.SelectedIndex = sel; else FillRows();
            txtWarn.Text = string.Join(Environment.NewLine, CableResults.Warnings());
        }

        private static string T(string en, string ar, string ru) { return UiLang.T(en, ar, ru); }

        public void ApplyLanguage()
        {
            Text = CableUi.TxtCableResults.TrimEnd('.');
            lblCase.Text = CableUi.TxtCase;
            btnClose.Text = UiLang.Close;
            // Columns are rebuilt on every call, each 88 px wide.
            lv.Columns.Clear();
            foreach (string h in new string[] { CableUi.TxtCable, CableUi.TxtJoints,
                CableUi.TxtTI, CableUi.TxtTJ, CableUi.TxtSag, CableUi.TxtState, CableUi.TxtConv })
                lv.Columns.Add(h, 88);
        }

        public int RowCount { get { return lv.Items.Count; } }

        private void FillRows()
        {
            lv.Items.Clear();
            // An index outside the case list shows a single no-results row instead of result rows.
            if (cboCase.SelectedIndex < 0 || cboCase.SelectedIndex >= cases.Count)
            {
                lv.Items.Add(new ListViewItem(CableUi.TxtNoResults));
                return;
            }
            var c = cases[cboCase.SelectedIndex];
            foreach (string[] r in CableUi.ResultRows(c.Key, c.Value))
                lv.Items.Add(new ListViewItem(r));
        }
    }
}
