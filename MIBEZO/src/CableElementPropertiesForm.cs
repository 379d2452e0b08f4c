/*
 * Two dialogs assign a structural cable definition: one to a single cable chosen by index, one to
 * every currently selected cable. Both fill their choice list from definitions 1 to
 * CableDefinition.Number. Each entry shows the stored name, or "Cable" plus the number, so list
 * position p always stands for definition p + 1. A commit goes through CableUi.ApplyDefinition and
 * then CableUi.RefreshViews. A failure is shown as a warning and leaves the dialog open. While
 * Myglobals.IfAnalysis is 1, the commit buttons are disabled and the apply methods return false,
 * so nothing is written.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

// ---------------------------------------------------------------------------
// ETABS-style cable assign/properties window (double-click a cable).
// Selects the single structural cable definition assigned to the clicked
// element; assignment data is keyed by element id (cable index).
// ---------------------------------------------------------------------------
namespace MIBEZO
{
    /// <summary>Cable Assigns: pick one definition for this element.</summary>
    public sealed class CableElementPropertiesForm : Form
    {
        /// <summary>
        /// Cable index passed to CableStore.Get and CableUi.ApplyDefinition; it stays fixed for the
        /// life of the dialog.
        /// </summary>
        private readonly int _cableIndex;

        private readonly ComboBox _def = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly Label _lblDef = new Label { AutoSize = true };
        private readonly Label _lblSection = new Label { AutoSize = true };
        private readonly Label _lblSectionVal = new Label { AutoSize = true, ForeColor = Color.DimGray, MaximumSize = new Size(320, 40) };
        private readonly Label _lblLength = new Label { AutoSize = true };
        private readonly Label _lblLengthVal = new Label { AutoSize = true };
        private readonly Label _lblWeight = new Label { AutoSize = true };
        private readonly Label _lblWeightVal = new Label { AutoSize = true };
        private readonly Label _lblL0 = new Label { AutoSize = true };
        private readonly Label _lblL0Val = new Label { AutoSize = true };
        private readonly Label _lblMode = new Label { AutoSize = true };
        private readonly Label _lblModeVal = new Label { AutoSize = true };
        private readonly Button _ok = new Button();
        private readonly Button _cancel = new Button();

        public CableElementPropertiesForm(int cableIndex)
        {
            _cableIndex = cableIndex;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 260);
            Font = new Font("Segoe UI", 9F);
            // Language 1 mirrors the whole layout right to left; any other value keeps the
            // left-to-right layout.
            if (Myglobals.TheLanguage == 1) { this.RightToLeft = RightToLeft.Yes; this.RightToLeftLayout = true; }

            // Running top offset: each row is placed at r, then r grows by that row's height (16,
            // 48, 84, 108, 132, 156), so the buttons land at 196 and end at 224, inside the
            // 260-pixel client height.
            int r = 16;
            Place(_lblDef, 16, r + 3); _def.Location = new Point(160, r); Controls.Add(_def); r += 32;
            Place(_lblSection, 16, r); Place(_lblSectionVal, 160, r); r += 36;
            Place(_lblLength, 16, r); Place(_lblLengthVal, 160, r); r += 24;
            Place(_lblWeight, 16, r); Place(_lblWeightVal, 160, r); r += 24;
            Place(_lblL0, 16, r); Place(_lblL0Val, 160, r); r += 24;
            Place(_lblMode, 16, r); Place(_lblModeVal, 160, r); r += 40;

            _ok.SetBounds(260, r, 80, 28); _cancel.SetBounds(350, r, 80, 28);
            Controls.AddRange(new Control[] { _ok, _cancel });

            // Only Cancel carries a fixed DialogResult; OK sets DialogResult.OK itself and only
            // after TryApply succeeds, so a failed apply keeps the dialog open.
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;
            AcceptButton = _ok;

            _ok.Click += (_, __) => { if (TryApply()) { DialogResult = DialogResult.OK; Close(); } };
            // This handler is wired before LoadValues, so selecting the stored definition while
            // loading already updates the section and mode readouts.
            _def.SelectedIndexChanged += (_, __) => RefreshReadoutsFromSelectedDef();

            ApplyLanguage();
            LoadValues();

            // TryApply checks the same flag again, so analysis mode blocks writes even if the
            // button is reached some other way.
            if (Myglobals.IfAnalysis == 1) _ok.Enabled = false;
        }

        private void Place(Control c, int x, int y) { c.Location = new Point(x, y); Controls.Add(c); }

        private void ApplyLanguage()
        {
            Text = CableUi.TxtCableProps.TrimEnd('.');
            _lblDef.Text = CableUi.TxtProperty;
            _lblSection.Text = CableUi.TxtSection;
            _lblLength.Text = CableUi.TxtLength;
            _lblWeight.Text = CableUi.TxtWeight;
            _lblL0.Text = CableUi.TxtL0;
            _lblMode.Text = CableUi.TxtDefineBy;
            _ok.Text = UiLang.Ok;
            _cancel.Text = UiLang.Cancel;
        }

        /// <summary>
        /// Length, L0 and weight always describe the cable itself. Section and mode are first taken
        /// from the cable, then replaced by the selected definition's values when that definition
        /// can be read.
        /// </summary>
        private void LoadValues()
        {
            CableDefinitionStoreAccess.EnsureDefault();

            CableDef d;
            // If the cable cannot be read, the dialog closes before any list or readout is filled.
            try { d = CableStore.Get(_cableIndex); } catch { Close(); return; }

            // A DefinitionIndex of 0 or less is treated as definition 1, so a definition is always
            // preselected when the list is not empty.
            int cur = d.DefinitionIndex > 0 ? d.DefinitionIndex : 1;
            _def.Items.Clear();
            int selIdx = 0;
            // Item i - 1 holds definition i; an unreadable or unnamed definition shows as "Cable"
            // plus its number. Example: with definition 3 current, selIdx becomes 2.
            for (int i = 1; i <= CableDefinition.Number; i++)
            {
                string name = "Cable" + i.ToString();
                StructuralCableDefinition cd;
                if (CableDefinitionStoreAccess.TryGet(i, out cd) && cd != null && !string.IsNullOrEmpty(cd.Name)) name = cd.Name;
                _def.Items.Add(name);
                if (i == cur) selIdx = _def.Items.Count - 1;
            }
            // Clear leaves no selection, so setting SelectedIndex here raises SelectedIndexChanged
            // and refreshes the readouts; an empty list stays unselected.
            if (_def.Items.Count > 0) _def.SelectedIndex = selIdx;

            double Ao, Io;
            double chord = CableUi.Chord(d);
            _lblLengthVal.Text = chord.ToString("0.0000", Ci) + " m";
            _lblL0Val.Text = d.L0.ToString("0.0000", Ci) + " m";

            // When Props returns false the weight shows a dash. Otherwise the second output is
            // used as weight per metre and multiplied by L0: w = 10 and L0 = 5 give "50 N  (w=10
            // N/m)".
            if (CableStore.Props(d.Section, out Ao, out Io))
                _lblWeightVal.Text = (Io * d.L0).ToString("0.###", Ci) + " N  (w=" + Io.ToString("0.###", Ci) + " N/m)";
            else
                _lblWeightVal.Text = "—";

            _lblSectionVal.Text = CableUi.SectionLabel(d.Section);
            _lblModeVal.Text = ModeText(d);
            // When the selected definition resolves, this overwrites the section and mode just set
            // from the cable; when it does not, the cable's own values stay.
            RefreshReadoutsFromSelectedDef();
        }

        /// <summary>
        /// Maps the combo position back to a definition number (position 0 gives definition 1) and
        /// shows that definition's section and mode. The labels stay unchanged when TryGet fails.
        /// </summary>
        private void RefreshReadoutsFromSelectedDef()
        {
            int di = _def.SelectedIndex + 1;
            StructuralCableDefinition sel;
            if (!CableDefinitionStoreAccess.TryGet(di, out sel) || sel == null) return;
            _lblSectionVal.Text = CableUi.SectionLabel(sel.SectionName);
            _lblModeVal.Text = ModeText(sel.Mode, sel.Value, sel.End);
        }

        private static string ModeText(CableDef d) => ModeText(d.Mode, d.Value, d.End);
        private static string ModeText(char mode, double value, int end)
        {
            if (mode == 'T') return CableUi.TxtModeT + " = " + (value / 1000.0).ToString("0.####", Ci) + " kN @ " + (end == 1 ? CableUi.TxtEndJ : CableUi.TxtEndI);
            if (mode == 'S') return CableUi.TxtModeS + " = " + value.ToString("0.####", Ci) + " m";
            return CableUi.TxtModeL + (value > 0 ? " = " + value.ToString("0.####", Ci) + " m" : " (" + CableUi.TxtModeLNew + ")");
        }

        /// <summary>
        /// Returns true only when the definition was applied; the OK handler closes the dialog only
        /// in that case.
        /// </summary>
        private bool TryApply()
        {
            if (Myglobals.IfAnalysis == 1) return false;

            // SelectedIndex is -1 when nothing is chosen, which gives 0 and an early false.
            int defIndex = _def.SelectedIndex + 1;
            if (defIndex < 1) return false;

            string err;
            if (!CableUi.ApplyDefinition(_cableIndex, defIndex, out err))
            {
                // The same message is passed for all three text arguments. If showing it throws, a
                // plain MessageBox owned by this dialog is shown instead.
                try { UiLang.MsgWarn(err, err, err); }
                catch { MessageBox.Show(this, err, Text); }
                return false;
            }

            CableUi.RefreshViews();
            return true;
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator in every readout, whatever the
        /// regional settings.
        /// </summary>
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;
    }

    /// <summary>Cable Assign: pick one definition for the selected cables.</summary>
    public sealed class CableAssignForm : Form
    {
        /// <summary>
        /// Definition names; list position p stands for definition p + 1.
        /// </summary>
        private readonly ListBox _list = new ListBox();
        private readonly Button _apply = new Button();
        private readonly Button _ok = new Button();
        private readonly Button _close = new Button();
        private readonly Button _defs = new Button();
        private readonly Label _caption = new Label();

        public CableAssignForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 320);
            Font = new Font("Segoe UI", 9F);

            _caption.SetBounds(16, 12, 380, 20);
            _list.SetBounds(16, 40, 280, 200);
            _defs.SetBounds(310, 40, 94, 28);
            _apply.SetBounds(310, 80, 94, 28);
            _ok.SetBounds(310, 180, 94, 28);
            _close.SetBounds(310, 216, 94, 28);

            _close.DialogResult = DialogResult.Cancel;
            CancelButton = _close;

            // Apply never closes the dialog, because DoAssign returns its close argument on
            // success. OK closes only when DoAssign returns true, which needs at least one cable
            // changed.
            _apply.Click += (_, __) => DoAssign(close: false);
            _ok.Click += (_, __) => { if (DoAssign(close: true)) Close(); };
            // Opens the definitions editor modally, then rebuilds the list so added or renamed
            // definitions appear. The selection returns to CableDefinition.SelectedToDraw.
            _defs.Click += (_, __) =>
            {
                using (var f = new CableDefinitionsForm())
                    f.ShowDialog(this);
                Reload();
            };

            Controls.AddRange(new Control[] { _caption, _list, _defs, _apply, _ok, _close });

            ApplyLanguage();
            Reload();

            if (Myglobals.IfAnalysis == 1) { _apply.Enabled = false; _ok.Enabled = false; }
        }

        private void ApplyLanguage()
        {
            Text = CableUi.TxtCableProps.TrimEnd('.');
            _caption.Text = CableUi.TxtProperty;
            _defs.Text = CableUi.TxtModifyDef;
            _apply.Text = UiLang.T("Apply", "تطبيق", "Применить");
            _ok.Text = UiLang.Ok;
            _close.Text = UiLang.Close;
        }

        /// <summary>
        /// Preselects CableDefinition.SelectedToDraw: a value of 3 selects position 2. A value of
        /// 0, or one past the end of the list, falls back to position 0.
        /// </summary>
        private void Reload()
        {
            CableDefinitionStoreAccess.EnsureDefault();

            _list.Items.Clear();
            for (int i = 1; i <= CableDefinition.Number; i++)
            {
                string name = "Cable" + i.ToString();
                StructuralCableDefinition d;
                if (CableDefinitionStoreAccess.TryGet(i, out d) && d != null && !string.IsNullOrEmpty(d.Name)) name = d.Name;
                _list.Items.Add(name);
            }
            if (_list.Items.Count > 0)
            {
                int idx = CableDefinition.SelectedToDraw - 1;
                if (idx < 0 || idx >= _list.Items.Count) idx = 0;
                _list.SelectedIndex = idx;
            }
        }

        /// <summary>
        /// Cable indices run from 1 to the count returned by CableStore.All, and each is checked
        /// with CableUi.IsSelected. A failing cable does not stop the loop; only the first error
        /// text is kept. Returns close on success and false otherwise.
        /// </summary>
        private bool DoAssign(bool close)
        {
            if (Myglobals.IfAnalysis == 1) return false;

            int defIndex = _list.SelectedIndex + 1;
            if (defIndex < 1) return false;

            var all = CableStore.All();
            int changed = 0;
            string lastErr = null;

            for (int ci = 1; ci <= all.Count; ci++)
            {
                if (!CableUi.IsSelected(ci)) continue;
                string err;
                if (CableUi.ApplyDefinition(ci, defIndex, out err)) changed++;
                else if (lastErr == null) lastErr = err;
            }

            // Warns only when no cable changed: it shows the first error if any cable failed,
            // otherwise the no-selection text. A partial success shows no warning.
            if (changed == 0)
            {
                string msg = lastErr ?? CableUi.TxtNoSelected;
                try { UiLang.MsgWarn(msg, msg, msg); }
                catch { MessageBox.Show(this, msg, Text); }
                return false;
            }

            // Storing the definition makes Reload preselect it the next time the list is built.
            CableDefinition.SelectedToDraw = defIndex;
            CableUi.RefreshViews();
            // MakeTempFiles runs only for a live main form. Any exception here is swallowed, so a
            // successful assignment still returns normally.
            try
            {
                MainForm mf = MainForm.TryGetMainForm();
                if (mf != null && !mf.IsDisposed) mf.MakeTempFiles(true);
            }
            catch { /* optional */ }
            return close;
        }
    }
}
