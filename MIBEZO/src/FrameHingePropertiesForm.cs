/*
 * A modal dialog that edits a working copy of the frame hinge property catalog. On load it takes a
 * snapshot from FrameHingePropertyCatalog into a draft array used from index 1 to _count, and
 * seeds one default moment hinge if the catalog has none. Add, copy, modify and delete change only
 * the draft; UniqueName keeps names distinct regardless of case, and RefreshList rebuilds the list
 * after each change, so list index i always maps to draft slot i + 1. Only OK writes the draft
 * back through Restore, while Cancel just closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    // Frame Hinge Properties form: a title, a defined-props list on the left,
    // and Add New / Add Copy / Modify / Delete buttons plus OK / Cancel on the right.
    public class FrameHingePropertiesForm : Form
    {
        /// <summary>
        /// Slot 0 is never used; entries live in slots 1.._count, and any slots above _count are
        /// spare capacity.
        /// </summary>
        private StructuralFrameHingeProperty[] _draft;
        /// <summary>
        /// Number of live draft entries, which is also the number of list items after RefreshList.
        /// </summary>
        private int _count;

        private readonly ListBox _list = new ListBox();
        private readonly Button _btnAdd = new Button();
        private readonly Button _btnCopy = new Button();
        private readonly Button _btnModify = new Button();
        private readonly Button _btnDelete = new Button();
        private readonly Button _btnOk = new Button();
        private readonly Button _btnCancel = new Button();

        public FrameHingePropertiesForm()
        {
            Text = "Define Frame Hinge Properties";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(520, 360);
            Font = new Font("Tahoma", 8.25f);

            Label header = new Label { Text = "Defined Hinge Props", Left = 12, Top = 12, AutoSize = true };
            _list.Left = 12; _list.Top = 32; _list.Width = 280; _list.Height = 280; _list.IntegralHeight = false;

            int bx = 310;
            ConfigureButton(_btnAdd, "Add New Property...", bx, 32, 190);
            ConfigureButton(_btnCopy, "Add Copy of Property...", bx, 66, 190);
            ConfigureButton(_btnModify, "Modify/Show Property...", bx, 100, 190);
            ConfigureButton(_btnDelete, "Delete Property", bx, 134, 190);
            ConfigureButton(_btnOk, "OK", 320, 318, 90);
            ConfigureButton(_btnCancel, "Cancel", 420, 318, 90);
            _btnCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _btnOk;
            CancelButton = _btnCancel;

            _btnAdd.Click += (s, e) => AddNew();
            _btnCopy.Click += (s, e) => AddCopy();
            _btnModify.Click += (s, e) => ModifySelected();
            _btnDelete.Click += (s, e) => DeleteSelected();
            _btnOk.Click += (s, e) => CommitAndClose();
            _list.DoubleClick += (s, e) => ModifySelected();

            Controls.Add(header); Controls.Add(_list);
            Controls.Add(_btnAdd); Controls.Add(_btnCopy); Controls.Add(_btnModify); Controls.Add(_btnDelete);
            Controls.Add(_btnOk); Controls.Add(_btnCancel);

            // Runs on every show, so the draft is re-read from the catalog each time the dialog
            // opens.
            Load += (s, e) =>
            {
                ApplyLanguage();
                _draft = FrameHingePropertyCatalog.Snapshot();
                _count = FrameHingePropertyCatalog.Number;
                if (_count < 1)
                {
                    // First open: offer a default moment hinge as a starting point the user can edit.
                    _draft = new StructuralFrameHingeProperty[2];
                    _draft[1] = StructuralFrameHingeProperty.CreateDefaultMomentM3("FH1");
                    _count = 1;
                }
                RefreshList();
                // Modify stays enabled so properties can still be opened and viewed; its edits
                // reach only the draft, which cannot be committed while OK is disabled.
                if (Myglobals.IfAnalysis == 1)
                {
                    // Read-only review after analysis: no additions, deletions or saved edits.
                    _btnAdd.Enabled = false;
                    _btnCopy.Enabled = false;
                    _btnDelete.Enabled = false;
                    _btnOk.Enabled = false;
                }
            };
        }

        private static void ConfigureButton(Button b, string text, int x, int y, int w)
        {
            b.Text = text; b.Left = x; b.Top = y; b.Width = w; b.Height = 28;
        }

        private void ApplyLanguage()
        {
            // Values 1 and 2 replace the English texts set in the constructor; any other value
            // keeps them.
            if (Myglobals.TheLanguage == 1)
            {
                Text = "تعريف خصائص مفصل الإطار";
                _btnAdd.Text = "إضافة خاصية جديدة...";
                _btnCopy.Text = "إضافة نسخة...";
                _btnModify.Text = "تعديل/عرض الخاصية...";
                _btnDelete.Text = "حذف الخاصية";
                _btnOk.Text = "موافق";
                _btnCancel.Text = "إلغاء";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Свойства шарниров рамы";
                _btnAdd.Text = "Добавить...";
                _btnCopy.Text = "Копировать...";
                _btnModify.Text = "Изменить/показать...";
                _btnDelete.Text = "Удалить";
                _btnOk.Text = "ОК";
                _btnCancel.Text = "Отмена";
            }
        }

        private void RefreshList()
        {
            // Keeps the old selection, clamped into range: with index 4 selected and 4 items left
            // after a delete, selection moves to 3; with nothing selected (-1) it becomes 0.
            int idx = _list.SelectedIndex;
            _list.Items.Clear();
            for (int i = 1; i <= _count; i++)
            {
                StructuralFrameHingeProperty p = _draft[i];
                // A null slot still gets a row, named "FH" plus its slot number with an empty
                // behavior, so rows stay aligned with slots.
                string n = p != null ? p.Name : "FH" + i;
                string b = p != null ? StructuralFrameHingeProperty.BehaviorName(p.Behavior) : "";
                _list.Items.Add(n + "  (" + b + ")");
            }
            if (_list.Items.Count > 0) _list.SelectedIndex = Math.Max(0, Math.Min(idx, _list.Items.Count - 1));
        }

        /// <summary>
        /// Converts the list index to a draft slot; 0 means nothing is selected.
        /// </summary>
        private int SelectedOneBased { get { return _list.SelectedIndex >= 0 ? _list.SelectedIndex + 1 : 0; } }

        private void EnsureDraftCapacity(int n)
        {
            // Guarantees slot n exists. Growth is max(n + 1, twice the current length): length 2
            // and n = 2 gives 4; a null draft with n = 1 gives 2.
            if (_draft != null && _draft.Length > n) return;
            StructuralFrameHingeProperty[] grown = new StructuralFrameHingeProperty[Math.Max(n + 1, (_draft != null ? _draft.Length : 1) * 2)];
            if (_draft != null) Array.Copy(_draft, grown, _draft.Length);
            _draft = grown;
        }

        // Add New: pick the behavior (axial/shear/moment) before the property editor opens.
        private void AddNew()
        {
            StructuralFrameHingeProperty np;
            // Stops if the picker is cancelled or returns no property.
            if (!FrameHingePropertyEditor.PickBehaviorThenCreate(this, out np) || np == null) return;
            np.Name = UniqueName(np.Name);
            EnsureDraftCapacity(_count + 1);
            _count++;
            _draft[_count] = np;
            RefreshList();
            // The new entry is the last slot, so its list index is _count - 1.
            _list.SelectedIndex = _count - 1;
        }

        private void AddCopy()
        {
            int j = SelectedOneBased;
            if (j < 1 || _draft[j] == null) return;
            StructuralFrameHingeProperty np = _draft[j].Clone();
            // The "_C" suffix is made unique before the editor opens, so copying "FH1" shows
            // "FH1_C", or "FH1_C_2" if that is taken; the name is checked again afterwards because
            // the user may rename it.
            np.Name = UniqueName(np.Name + "_C");
            if (!FrameHingePropertyEditor.Edit(this, np)) return;
            np.Name = UniqueName(np.Name);
            EnsureDraftCapacity(_count + 1);
            _count++;
            _draft[_count] = np;
            RefreshList();
            _list.SelectedIndex = _count - 1;
        }

        // Click Modify then the editor shows the property's current data.
        private void ModifySelected()
        {
            int j = SelectedOneBased;
            if (j < 1 || _draft[j] == null) return;
            // Edits a clone, so cancelling the editor leaves the draft entry unchanged.
            StructuralFrameHingeProperty tp = _draft[j].Clone();
            if (!FrameHingePropertyEditor.Edit(this, tp)) return;
            // Renames only when another entry already has the edited name, skipping slot j, so
            // keeping the property's own name is not treated as a clash.
            for (int x = 1; x <= _count; x++)
            {
                if (x == j || _draft[x] == null) continue;
                if (string.Equals(_draft[x].Name, tp.Name, StringComparison.OrdinalIgnoreCase)) { tp.Name = UniqueName(tp.Name); break; }
            }
            _draft[j] = tp;
            RefreshList();
            _list.SelectedIndex = j - 1;
        }

        private void DeleteSelected()
        {
            int j = SelectedOneBased;
            if (j < 1) return;
            // Shifts later entries down one slot to close the gap, then clears the old last slot
            // and reduces the count.
            for (int k = j; k < _count; k++) _draft[k] = _draft[k + 1];
            _draft[_count] = null;
            _count--;
            RefreshList();
        }

        private string UniqueName(string preferred)
        {
            // A blank or whitespace name falls back to "FH1"; otherwise surrounding spaces are
            // trimmed.
            string baseName = string.IsNullOrWhiteSpace(preferred) ? "FH1" : preferred.Trim();
            string candidate = baseName;
            int n = 1;
            while (true)
            {
                bool clash = false;
                for (int i = 1; i <= _count; i++)
                    if (_draft[i] != null && string.Equals(_draft[i].Name, candidate, StringComparison.OrdinalIgnoreCase)) { clash = true; break; }
                if (!clash) return candidate;
                n++;
                // Suffixes start at _2: if "FH1" is taken the result is "FH1_2", and if that is
                // also taken, "FH1_3", compared without regard to case.
                candidate = baseName + "_" + n;
            }
        }

        private void CommitAndClose()
        {
            // Hands the whole draft and its count to the catalog, replacing what the dialog
            // loaded, before the OK result closes the form.
            FrameHingePropertyCatalog.Restore(_draft, _count);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
