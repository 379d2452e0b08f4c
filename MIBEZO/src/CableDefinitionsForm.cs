/*
 * Lets the user list, add, copy, modify and delete cable definitions and edit one definition in a
 * dialog. CableDefinitionsForm loads clones of the stored definitions into a draft list that
 * mirrors its list box, so edits happen on copies until they are written back. A modify writes its
 * draft to the store at once and reapplies it to the drawn cables. Pressing OK rewrites every
 * draft into store slots 1..N in list order, trims the rest and moves cables to their definition's
 * new slot. CableDefinitionDataForm validates the fields and writes them into the draft it was
 * given only when OK succeeds. When Myglobals.IfAnalysis is 1, both dialogs become read-only
 * views.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public sealed class CableDefinitionsForm : Form
    {
        /// <summary>
        /// Drafts match the list box by position, so _list.Items[i] always shows _drafts[i].Name.
        /// Each draft's Index holds its 1-based store slot, or 0 for a copy that has not been
        /// stored yet.
        /// </summary>
        readonly List<MIBEZO.Classes.StructuralCableDefinition> _drafts = new List<MIBEZO.Classes.StructuralCableDefinition>();
        readonly ListBox _list = new ListBox();
        readonly Button _add = new Button();
        readonly Button _copy = new Button();
        readonly Button _modify = new Button();
        readonly Button _delete = new Button();
        readonly Button _ok = new Button();
        readonly Button _cancel = new Button();
        readonly Label _caption = new Label();

        public CableDefinitionsForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(520, 292);
            Font = new System.Drawing.Font("Segoe UI", 9f);

            _caption.SetBounds(16, 12, 280, 18);
            _list.SetBounds(16, 34, 280, 200);
            // Copy, modify and delete depend on a selection, so their enabled state follows every
            // selection change.
            _list.SelectedIndexChanged += (_, __) => UpdateButtons();
            _add.SetBounds(312, 34, 192, 28);
            _copy.SetBounds(312, 68, 192, 28);
            _modify.SetBounds(312, 102, 192, 28);
            _delete.SetBounds(312, 136, 192, 28);
            _ok.SetBounds(312, 206, 192, 28);
            _cancel.SetBounds(312, 240, 192, 28);
            // Cancel closes through its DialogResult without a handler, discarding unsaved drafts;
            // changes that ModifyClick already persisted stay in the store. OK has no
            // DialogResult, so OkClick sets it only after writing back.
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;
            AcceptButton = _ok;

            _add.Click += AddClick;
            _copy.Click += CopyClick;
            _modify.Click += ModifyClick;
            _delete.Click += DeleteClick;
            _ok.Click += OkClick;
            Controls.AddRange(new Control[]
            {
                _caption, _list, _add, _copy, _modify, _delete, _ok, _cancel
            });

            // LoadDrafts selects the first row, which already fires UpdateButtons; the explicit
            // call also covers an empty list.
            ApplyLanguage();
            LoadDrafts();
            UpdateButtons();

            // In analysis mode only Modify stays usable, to open a definition for viewing;
            // UpdateButtons keeps the other three untouched there.
            if (Myglobals.IfAnalysis == 1)
            {
                _add.Enabled = false;
                _copy.Enabled = false;
                _delete.Enabled = false;
                _ok.Enabled = false;
            }
        }

        void ApplyLanguage()
        {
            Text = CableUi.TxtCableDefs.TrimEnd('.');
            _caption.Text = CableUi.TxtCableDefs.TrimEnd('.');
            _add.Text = CableUi.TxtAddDef;
            _copy.Text = CableUi.TxtCopyDef;
            _modify.Text = CableUi.TxtModifyDef;
            _delete.Text = CableUi.TxtDeleteDef;
            _ok.Text = UiLang.Ok;
            _cancel.Text = UiLang.Cancel;
        }

        void LoadDrafts()
        {
            // Ensures a default definition exists before the stored slots are read.
            CableDefinitionStoreAccess.EnsureDefault();
            // Fill in missing section names of stored definitions from the drawn cables that use them.
            try
            {
                foreach (var c in CableStore.All())
                {
                    if (c == null || string.IsNullOrWhiteSpace(c.Section)) continue;
                    // A cable with DefinitionIndex 0 or below is treated as using slot 1, the same
                    // fallback PersistDraft uses when matching cables.
                    int idx = c.DefinitionIndex > 0 ? c.DefinitionIndex : 1;
                    if (!CableDefinitionStoreAccess.TryGet(idx, out var stored) || stored == null) continue;
                    if (string.IsNullOrWhiteSpace(stored.SectionName)) stored.SectionName = c.Section;
                }
            }
            catch { }
            // The committed definition count is the upper slot bound. Slots that cannot be fetched
            // are skipped, so a list position can differ from its slot, which is why each clone
            // records its slot in Index.
            int committedTotal = StructuralModelStore.Instance.Model.CableDefinitions.Count;
            for (int i = 1; i <= committedTotal; i++)
            {
                if (!CableDefinitionStoreAccess.TryGet(i, out var stored) || stored == null) continue;
                var clone = stored.Clone();
                clone.Index = i;
                _drafts.Add(clone);
                _list.Items.Add(stored.Name);
            }
            if (_list.Items.Count > 0) _list.SelectedIndex = 0;
        }

        void UpdateButtons()
        {
            // SelectedIndex is -1 when nothing is selected or the list is empty.
            bool selected = _list.SelectedIndex >= 0;
            if (Myglobals.IfAnalysis == 1)
            {
                _modify.Enabled = selected;
                return;
            }
            _copy.Enabled = selected;
            _modify.Enabled = selected;
            _delete.Enabled = selected;
        }

        void AddClick(object sender, EventArgs e)
        {
            // The seed counts one past the current drafts, e.g. two drafts give "Cable3", or
            // "Cable3_1" if that name exists. The draft is added only if the edit dialog returns
            // OK.
            var draft = MIBEZO.Classes.StructuralCableDefinition.CreateDefault(NextName("Cable" + (_drafts.Count + 1)), CableDefinitionStoreAccess.FirstUsableSection());
            if (!Edit(draft)) return;
            _drafts.Add(draft);
            _list.Items.Add(draft.Name);
            _list.SelectedIndex = _drafts.Count - 1;
        }

        void CopyClick(object sender, EventArgs e)
        {
            int source = _list.SelectedIndex;
            if (source < 0) return;
            var draft = _drafts[source].Clone();
            // A copy has no store slot yet. Index 0 makes PersistDraft give it the next free slot
            // and OkClick place it by its list position.
            draft.Index = 0;
            // "Cable1" becomes "Cable1_1", or the next free numbered suffix.
            draft.Name = NextName(draft.Name);
            if (!Edit(draft)) return;
            _drafts.Add(draft);
            _list.Items.Add(draft.Name);
            _list.SelectedIndex = _drafts.Count - 1;
        }

        void ModifyClick(object sender, EventArgs e)
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            // Preserve the definition's 1-based array slot.
            int preservedIndex = _drafts[i].Index;
            // Editing a clone leaves the listed draft untouched when the dialog is cancelled.
            // Passing the original as exceptDraft lets the definition keep its own name.
            var draft = _drafts[i].Clone();
            if (!Edit(draft, _drafts[i])) return;
            if (Myglobals.IfAnalysis == 1) return;          // read-only review: never mutate or persist
            // Index is restored in case the edit dialog or cloning changed it.
            draft.Index = preservedIndex;
            _drafts[i] = draft;
            _list.Items[i] = draft.Name;
            // Persist the edited draft immediately so drawn cables pick up the change.
            PersistDraft(i);
        }

        /// <summary>
        /// Push a single edited draft through CableDefinitionStoreAccess and reapply it
        /// to every drawn cable that resolves to that array slot.
        /// </summary>
        void PersistDraft(int draftIndex)
        {
            // Invalid positions are ignored, and analysis mode never writes to the store.
            if (draftIndex < 0 || draftIndex >= _drafts.Count) return;
            if (Myglobals.IfAnalysis == 1) return;
            var draft = _drafts[draftIndex];
            // A draft that was never stored has Index 0. In that case the first slot past every
            // stored and listed slot is used, and recorded in Index for later edits.
            int storeIndex = draft.Index > 0 ? draft.Index : NextFreeSlot();
            // Ensure creates the slot when needed; CopyFrom then copies the draft's values into
            // it.
            var stored = CableDefinitionStoreAccess.Ensure(storeIndex);
            stored.CopyFrom(draft);
            draft.Index = storeIndex;
            // CableDefinition.Number only grows here, so it stays at least as large as the highest
            // slot written.
            if (CableDefinition.Number < storeIndex) CableDefinition.Number = storeIndex;
            try
            {
                var cables = CableStore.All();
                for (int i = 0; i < cables.Count; i++)
                {
                    var c = cables[i];
                    int cDef = c.DefinitionIndex;
                    // A cable matches when it uses this slot, or when it has no valid index (below
                    // 1) and the slot is 1. ApplyDefinition takes a 1-based cable number, hence i
                    // + 1.
                    if (cDef != storeIndex && !(cDef < 1 && storeIndex == 1)) continue;
                    CableUi.ApplyDefinition(i + 1, storeIndex, out _);
                }
            }
            catch { }
            // Marks the open file as modified.
            Myglobals.TheFileIsChanged = 1;
        }

        private int NextFreeSlot()
        {
            // The next free slot lies above both the stored count and any slot a draft already
            // claims. For example, Number 3 and draft slots 1, 2, 3 and 5 give 6.
            int max = CableDefinition.Number;
            foreach (var d in _drafts) if (d != null && d.Index > max) max = d.Index;
            return max + 1;
        }

        void DeleteClick(object sender, EventArgs e)
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            var draft = _drafts[i];
            // The fallback name is only used in the warning text.
            string defName = (draft != null && !string.IsNullOrEmpty(draft.Name)) ? draft.Name : ("Cable" + (i + 1));
            int defIdx1 = draft != null ? draft.Index : 0;
            // A draft with Index 0 has never been stored, so no cable can use it and the check is
            // skipped.
            int inUse = defIdx1 > 0 ? CableDefinitionStoreAccess.CountElementsUsing(defIdx1) : 0;
            if (inUse > 0)
            {
                string msgAr = "لا يمكن حذف التعريف «" + defName + "» لأنه مسند إلى " + inUse + " كابل/كابلات في النموذج.";
                string msgEn = "Cannot delete definition \"" + defName + "\" because it is assigned to " + inUse + " cable(s) in the model.";
                string msgRu = "Нельзя удалить определение «" + defName + "»: оно назначено " + inUse + " кабель/кабелям в модели.";
                // The warning is offered in English, Arabic and Russian; if MsgWarn throws, a
                // plain message box shows Arabic when TheLanguage is 1 and English otherwise.
                try { UiLang.MsgWarn(msgEn, msgAr, msgRu); }
                catch { MessageBox.Show(this, Myglobals.TheLanguage == 1 ? msgAr : msgEn, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                return;
            }
            // Removal only affects the drafts; the store changes when OK rewrites and trims the
            // slots.
            _drafts.RemoveAt(i);
            _list.Items.RemoveAt(i);
            if (_list.Items.Count == 0) return;
            // Keeps the selection at the same position, or on the new last row when the last one
            // was deleted.
            _list.SelectedIndex = Math.Min(i, _list.Items.Count - 1);
        }

        bool Edit(MIBEZO.Classes.StructuralCableDefinition draft, MIBEZO.Classes.StructuralCableDefinition exceptDraft = null)
        {
            // The comparison is by reference, so only the draft being modified is left out of the
            // names the dialog treats as taken.
            var taken = new List<string>();
            foreach (var c in _drafts)
            {
                if (ReferenceEquals(c, exceptDraft)) continue;
                taken.Add(c.Name);
            }
            using (var form = new CableDefinitionDataForm(draft, taken))
                return form.ShowDialog(this) == DialogResult.OK;
        }

        string NextName(string seed)
        {
            // A blank seed falls back to "Cable"; other seeds are trimmed first.
            string baseName = string.IsNullOrWhiteSpace(seed) ? "Cable" : seed.Trim();
            if (!NameTaken(baseName)) return baseName;
            // Tries base_1 through base_9999 and returns the first free one; the final fallback
            // adds the first four hex digits of a new GUID.
            for (int n = 1; n < 10000; n++)
            {
                string candidate = baseName + "_" + n;
                if (!NameTaken(candidate)) return candidate;
            }
            return baseName + "_" + System.Guid.NewGuid().ToString("N").Substring(0, 4);
        }

        bool NameTaken(string name)
        {
            // Names are compared case-insensitively, matching the check in
            // CableDefinitionDataForm.TryCommit.
            foreach (var c in _drafts) if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        void OkClick(object sender, EventArgs e)
        {
            // Maps each draft's old store slot to its new 1-based list position. For example,
            // drafts with slots 1 and 3 plus a copy with slot 0 give {1→1, 3→2}, and the copy goes
            // to slot 3.
            var slotMap = new Dictionary<int, int>();
            for (int i = 0; i < _drafts.Count; i++)
                if (_drafts[i].Index > 0) slotMap[_drafts[i].Index] = i + 1;
            // Slots are rewritten strictly in list order, so a draft's final slot is its list
            // position plus one.
            for (int i = 0; i < _drafts.Count; i++)
            {
                var stored = CableDefinitionStoreAccess.Ensure(i + 1);
                stored.CopyFrom(_drafts[i]);
            }
            // Slots past the draft count are dropped; with no drafts left, a default definition is
            // recreated so at least one exists.
            CableDefinitionStoreAccess.TrimTo(_drafts.Count);
            if (_drafts.Count < 1) CableDefinitionStoreAccess.EnsureDefault();
            // The definition chosen for drawing must lie in 1..Number, otherwise slot 1 is used,
            // and Selected is synced to it.
            if (CableDefinition.SelectedToDraw < 1 || CableDefinition.SelectedToDraw > CableDefinition.Number)
                CableDefinition.SelectedToDraw = 1;
            CableDefinition.Selected = CableDefinition.SelectedToDraw;

            try
            {
                // Read-only review: never resolve/rename/mutate drawn cables.
                if (Myglobals.IfAnalysis != 1)
                {
                    var cables = CableStore.All();
                    for (int i = 0; i < cables.Count; i++)
                    {
                        int idx = cables[i].DefinitionIndex;
                        // Cables follow their definition to its new slot in list order.
                        if (slotMap.TryGetValue(idx, out int moved)) idx = moved;
                        if (idx < 1 || idx > _drafts.Count) continue;   // orphan: keep its stored values
                        CableUi.ApplyDefinition(i + 1, idx, out _);
                    }
                }
            }
            catch { }
            Myglobals.TheFileIsChanged = 1;
            try
            {
                var main = MainForm.TryGetMainForm();
                // The cable property grid is refreshed only when the main form is alive and its
                // property grid choice is 27.
                if (main != null && !main.IsDisposed && Myglobals.PropertyGridchoice == 27)
                    main.RefreshCablePropertyGrid();
            }
            catch { }
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>
    /// Edits one cable definition: name, section, definition mode with its value, end, breaking
    /// strength and safety factor, writing into the given draft only when all fields pass
    /// TryCommit.
    /// </summary>
    public sealed class CableDefinitionDataForm : Form
    {
        /// <summary>
        /// The invariant culture is the second parse attempt after the current culture.
        /// </summary>
        static readonly System.Globalization.CultureInfo Ci = System.Globalization.CultureInfo.InvariantCulture;
        readonly MIBEZO.Classes.StructuralCableDefinition _draft;
        readonly List<string> _takenNames;
        readonly TextBox _name = new TextBox { Width = 280 };
        readonly ComboBox _section = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 280 };
        readonly Label _secInfo = new Label { AutoSize = true, ForeColor = System.Drawing.Color.DimGray, MaximumSize = new System.Drawing.Size(360, 40) };
        readonly RadioButton _rbL = new RadioButton { AutoSize = true };
        readonly RadioButton _rbT = new RadioButton { AutoSize = true };
        readonly RadioButton _rbS = new RadioButton { AutoSize = true };
        readonly TextBox _value = new TextBox { Width = 120 };
        readonly ComboBox _end = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        readonly Label _lblName = new Label { AutoSize = true };
        readonly Label _lblSection = new Label { AutoSize = true };
        readonly Label _lblMode = new Label { AutoSize = true };
        readonly Label _lblValue = new Label { AutoSize = true };
        readonly Label _lblEnd = new Label { AutoSize = true };
        readonly TextBox _breaking = new TextBox { Width = 120 };
        readonly TextBox _sf = new TextBox { Width = 120 };
        readonly Label _lblBreaking = new Label { AutoSize = true };
        readonly Label _lblSf = new Label { AutoSize = true };
        readonly Button _ok = new Button();
        readonly Button _cancel = new Button();

        /// <summary>
        /// These members let internal callers fill the two check boxes and run the validation
        /// without showing the dialog.
        /// </summary>
        internal TextBox BreakingBox => _breaking;
        internal TextBox SafetyFactorBox => _sf;
        internal bool CommitForTest() => TryCommit();

        public CableDefinitionDataForm(MIBEZO.Classes.StructuralCableDefinition draft, List<string> takenNames)
        {
            // A null draft is rejected; a null list of taken names is treated as empty.
            _draft = draft ?? throw new ArgumentNullException(nameof(draft));
            _takenNames = takenNames ?? new List<string>();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(470, 360);
            Font = new System.Drawing.Font("Tahoma", 8.25f);
            // Arabic uses TheLanguage 1 (the same value DeleteClick's fallback checks), so the
            // layout is mirrored right-to-left.
            if (Myglobals.TheLanguage == 1) { RightToLeft = RightToLeft.Yes; RightToLeftLayout = true; }

            // y is a running top position; each row adds its height so the following controls
            // stack below it.
            int y = 12;
            Place(_lblName, 12, y + 3); Place(_name, 125, y); y += 28;
            Place(_lblSection, 12, y + 3); Place(_section, 125, y); y += 24;
            Place(_secInfo, 125, y); y += 22;
            Place(_lblMode, 12, y);
            Place(_rbL, 125, y); y += 22;
            Place(_rbT, 125, y); y += 22;
            Place(_rbS, 125, y); y += 28;
            Place(_lblValue, 12, y + 3); Place(_value, 125, y); y += 28;
            Place(_lblEnd, 12, y + 3); Place(_end, 125, y); y += 28;
            Place(_lblBreaking, 12, y + 3); Place(_breaking, 190, y); y += 28;
            Place(_lblSf, 12, y + 3); Place(_sf, 190, y); y += 40;
            _ok.SetBounds(280, y, 80, 25); _cancel.SetBounds(370, y, 80, 25);
            Controls.AddRange(new Control[] { _ok, _cancel });
            AcceptButton = _ok; CancelButton = _cancel;
            _cancel.DialogResult = DialogResult.Cancel;
            _ok.Click += (_, __) =>
            {
                if (TryCommit()) { DialogResult = DialogResult.OK; Close(); }
            };

            ApplyLanguage();
            FillSections();
            // Fixed end texts are added here; ApplyLanguage replaces them only when both items
            // already exist.
            _end.Items.AddRange(new object[] { "End I", "End J" });
            _name.Text = _draft.Name ?? "";
            SelectSection(_draft.SectionName);
            if (_draft.Mode == 'T') _rbT.Checked = true;
            else if (_draft.Mode == 'S') _rbS.Checked = true;
            else _rbL.Checked = true;
            // Mode T is stored at 1000 times the displayed kN figure, so it is divided back here,
            // e.g. 25000 shows as 25. A non-positive L value is shown as 0.
            _value.Text = (_draft.Mode == 'L'
                ? (_draft.Value > 0 ? _draft.Value : 0)
                : _draft.Mode == 'T' ? _draft.Value / 1000.0 : _draft.Value).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
            _end.SelectedIndex = _draft.End == 1 ? 1 : 0;
            // Breaking strength uses the same factor of 1000; a safety factor of 0 or below is
            // shown as 2.
            _breaking.Text = (_draft.BreakingStrength > 0 ? _draft.BreakingStrength / 1000.0 : 0).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
            _sf.Text = (_draft.SafetyFactor > 0 ? _draft.SafetyFactor : 2).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
            _rbL.CheckedChanged += (_, __) => ModeChanged();
            _rbT.CheckedChanged += (_, __) => ModeChanged();
            _rbS.CheckedChanged += (_, __) => ModeChanged();
            _section.SelectedIndexChanged += (_, __) => UpdateSecInfo();
            // Called directly so the value label and end box match the initial mode, since setting
            // Checked above happened before the handlers were attached.
            ModeChanged();
            UpdateSecInfo();

            // OK is disabled in analysis mode, so the dialog can never return OK and the draft is
            // never changed.
            if (Myglobals.IfAnalysis == 1)
            {
                _ok.Enabled = false;
                _name.ReadOnly = true;
                _value.ReadOnly = true;
                _section.Enabled = false;
                _rbL.Enabled = _rbT.Enabled = _rbS.Enabled = false;
                _end.Enabled = false;
                _breaking.ReadOnly = true;
                _sf.ReadOnly = true;
            }
        }

        void Place(Control c, int x, int y)
        {
            c.Location = new System.Drawing.Point(x, y);
            Controls.Add(c);
        }

        void ApplyLanguage()
        {
            Text = CableUi.TxtCableDefs.TrimEnd('.');
            _lblName.Text = CableUi.TxtName;
            _lblSection.Text = CableUi.TxtSection;
            _lblMode.Text = CableUi.TxtDefineBy;
            _rbL.Text = CableUi.TxtModeL;
            _rbT.Text = CableUi.TxtModeT;
            _rbS.Text = CableUi.TxtModeS;
            _lblValue.Text = CableUi.TxtValue;
            _lblEnd.Text = CableUi.TxtEnd;
            _lblBreaking.Text = CableCheckText.Breaking;
            _lblSf.Text = CableCheckText.SafetyFactor;
            _ok.Text = UiLang.Ok;
            _cancel.Text = UiLang.Cancel;
            // Replaces the end texts only once both entries exist.
            if (_end.Items.Count >= 2)
            {
                _end.Items[0] = CableUi.TxtEndI;
                _end.Items[1] = CableUi.TxtEndJ;
            }
        }

        void FillSections()
        {
            _section.Items.Clear();
            foreach (var sec in CableUi.CableSections()) _section.Items.Add(sec);
        }

        void SelectSection(string name)
        {
            // With no sections listed, nothing can be selected and TryCommit later warns that no
            // section is chosen.
            if (_section.Items.Count == 0) return;
            if (!string.IsNullOrWhiteSpace(name))
            {
                for (int i = 0; i < _section.Items.Count; i++)
                {
                    if (string.Equals(_section.Items[i].ToString(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        _section.SelectedIndex = i;
                        return;
                    }
                }
                // A name that is not listed is inserted at the top and selected, so the draft's
                // section stays visible; TryCommit still rejects it if CableStore.Props cannot
                // resolve it.
                _section.Items.Insert(0, name);
                _section.SelectedIndex = 0;
            }
            else _section.SelectedIndex = 0;
        }

        void UpdateSecInfo()
        {
            _secInfo.Text = _section.SelectedItem == null ? ""
                : CableUi.SectionLabel(_section.SelectedItem.ToString());
        }

        void ModeChanged()
        {
            // The end choice only applies to mode T, and the value label shows the unit each mode
            // expects.
            _end.Enabled = _rbT.Checked;
            if (_rbL.Checked) _lblValue.Text = CableUi.TxtValue + " (L0)";
            else if (_rbT.Checked) _lblValue.Text = CableUi.TxtValue + " (kN)";
            else _lblValue.Text = CableUi.TxtValue + " (m)";
        }

        bool TryCommit()
        {
            string name = (_name.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                Warn(CableUi.TxtBadName);
                return false;
            }
            // Case-insensitive, so "cable1" clashes with "Cable1".
            foreach (var taken in _takenNames)
                if (string.Equals(taken, name, StringComparison.OrdinalIgnoreCase))
                {
                    Warn(CableUi.TxtNameTaken);
                    return false;
                }
            if (_section.SelectedItem == null)
            {
                Warn(CableUi.TxtNoSection);
                return false;
            }
            string secName = _section.SelectedItem.ToString();
            double a, b;
            // The section must resolve through CableStore.Props; its two outputs are not used
            // here.
            if (!CableStore.Props(secName, out a, out b))
            {
                Warn(CableUi.TxtNoSection);
                return false;
            }
            char mode = _rbT.Checked ? 'T' : _rbS.Checked ? 'S' : 'L';
            // The current culture is tried first, then the invariant culture, so "2.5" still
            // parses as 2.5 in a culture that uses a comma as decimal separator.
            if (!(double.TryParse(_value.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double val)
                || double.TryParse(_value.Text, System.Globalization.NumberStyles.Float, Ci, out val)))
            {
                Warn(CableUi.TxtBadValue);
                return false;
            }
            if (mode == 'T')
            {
                // Modes T and S need a value strictly above 0 (the negated check also rejects
                // NaN), and T is scaled by 1000 for storage. Mode L rejects only negative values.
                if (!(val > 0))
                {
                    Warn(CableUi.TxtBadValue);
                    return false;
                }
                val *= 1000.0;
            }
            else if (mode == 'S')
            {
                if (!(val > 0))
                {
                    Warn(CableUi.TxtBadValue);
                    return false;
                }
            }
            else if (val < 0)
            {
                Warn(CableUi.TxtBadValue);
                return false;
            }

            // Breaking strength may be 0 but not negative, NaN or infinite; the safety factor must
            // be strictly positive and finite.
            if (!(double.TryParse(_breaking.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double broken)
                || double.TryParse(_breaking.Text, System.Globalization.NumberStyles.Float, Ci, out broken))
                || !(broken >= 0) || double.IsInfinity(broken))
            {
                Warn(CableCheckText.BadB);
                return false;
            }
            if (!(double.TryParse(_sf.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out double gamma)
                || double.TryParse(_sf.Text, System.Globalization.NumberStyles.Float, Ci, out gamma))
                || !(gamma > 0) || double.IsInfinity(gamma))
            {
                Warn(CableCheckText.BadSF);
                return false;
            }
            // The draft is written only after every check has passed, so a failed commit leaves it
            // unchanged.
            _draft.Name = name;
            _draft.BreakingStrength = broken * 1000.0;
            _draft.SafetyFactor = gamma;
            _draft.SectionName = secName;
            _draft.Mode = mode;
            // By this point val is already in stored units, with mode T multiplied by 1000.
            _draft.Value = mode == 'L' ? val : val;
            // End is 1 only for mode T with the second end chosen; every other case stores 0.
            _draft.End = mode == 'T' && _end.SelectedIndex == 1 ? 1 : 0;
            return true;
        }

        void Warn(string msg)
        {
            // The same text is passed for all three languages; if MsgWarn throws, a plain message
            // box is shown.
            try { UiLang.MsgWarn(msg, msg, msg); }
            catch { MessageBox.Show(this, msg, Text); }
        }
    }
}
