/*
 * Keeps the door-type catalog as an in-memory draft and writes it back to the store only on OK. On
 * Load it reads types 1..ArchDoorS.Number through TryGetDoorType, passes each through Clone,
 * records its 1-based store position in Index and normalizes it. Edit, duplicate and new open
 * ArchDoorTypeEditForm and change only _draft, keeping names unique. Delete refuses the last
 * remaining type and any type that doors in the model still use. CommitAndClose remaps door
 * instances against the draft, replaces the stored types, sets the selected type and redraws the
 * main views; Cancel simply discards the draft. The mutating buttons follow
 * ArchOpeningSupport.CanMutateOpenings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// Door window: list, edit, duplicate, create, delete; OK commits catalog and selects row.
    /// </summary>
    public class ArchDoorTypesForm : Form
    {
        private readonly ListBox _list;
        private readonly Button _edit;
        private readonly Button _dup;
        private readonly Button _create;
        private readonly Button _delete;
        private readonly Button _ok;
        private readonly Button _cancel;
        /// <summary>
        /// Index &gt; 0 is the store position an entry was loaded from; Index 0 marks entries added
        /// in this dialog. The whole list, with these indices, is what CommitAndClose hands to
        /// RemapDoorInstancesFromDraftCatalog.
        /// </summary>
        private readonly List<StructuralArchDoorType> _draft = new List<StructuralArchDoorType>();
        /// <summary>
        /// 1-based type to select after loading; 0 or less falls back to ArchDoorS.Selected.
        /// </summary>
        private int _selectTypeIndex;

        public ArchDoorTypesForm(int selectedTypeIndex = 0)
        {
            _selectTypeIndex = selectedTypeIndex;
            Text = L("نافذة الأبواب", "Doors", "Двери");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 340);
            if (Myglobals.TheLanguage == 1)
                RightToLeft = RightToLeft.Yes;

            _list = new ListBox { Location = new Point(12, 12), Size = new Size(320, 270) };
            _list.DoubleClick += (s, e) => EditSelected();
            _list.SelectedIndexChanged += (s, e) => UpdateDeleteEnabled();
            Controls.Add(_list);

            const int x = 348;
            int y = 12;
            const int w = 118;
            const int h = 28;
            const int gap = 8;
            _edit = Btn(L("تعديل", "Edit", "Изменить"), x, y, w, (s, e) => EditSelected());
            y += h + gap;
            _dup = Btn(L("إنشاء نسخة", "Duplicate", "Копия"), x, y, w, (s, e) => DuplicateSelected());
            y += h + gap;
            _create = Btn(L("إنشاء", "New", "Создать"), x, y, w, (s, e) => CreateNew());
            y += h + gap;
            _delete = Btn(L("حذف", "Delete", "Удалить"), x, y, w, (s, e) => DeleteSelected());

            _ok = Btn(L("إدخال", "OK", "Ввод"), 230, 298, 110, (s, e) => CommitAndClose());
            _cancel = Btn(L("إلغاء", "Cancel", "Отмена"), 348, 298, 118, (s, e) => { DialogResult = DialogResult.Cancel; Close(); });
            CancelButton = _cancel;
            AcceptButton = _ok;
            // Taken once at construction. Delete is reevaluated later by UpdateDeleteEnabled on
            // every selection change.
            bool mut = ArchOpeningSupport.CanMutateOpenings();
            _edit.Enabled = mut;
            _dup.Enabled = mut;
            _create.Enabled = mut;
            _ok.Enabled = mut;
            _delete.Enabled = mut;

            Load += (s, e) => LoadDraftFromProject();
        }

        private Button Btn(string text, int x, int y, int w, EventHandler click)
        {
            var b = new Button { Text = text, Location = new Point(x, y), Width = w, Height = 28 };
            b.Click += click;
            Controls.Add(b);
            return b;
        }

        private void LoadDraftFromProject()
        {
            ArchOpeningStoreAccess.EnsureDefaultDoorTypes();
            _draft.Clear();
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                StructuralArchDoorType t;
                // Slots that are missing or null are skipped, so a draft position can differ from
                // the store index; Index keeps the original.
                if (!ArchOpeningStoreAccess.TryGetDoorType(i, out t) || t == null) continue;
                StructuralArchDoorType c = ArchDoorTypeSketch.Clone(t);
                c.Index = i;
                ArchDoorTypeSketch.Normalize(c);
                _draft.Add(c);
            }
            // Guarantees at least one entry, which the delete rules and CommitAndClose depend on.
            if (_draft.Count == 0)
                _draft.Add(ArchDoorTypeSketch.CreateDefault(1, 1));
            RefreshList(_selectTypeIndex > 0 ? _selectTypeIndex : ArchDoorS.Selected);
        }

        /// <summary>
        /// selectIndex1 is 1-based and clamped to the list, e.g. 0 selects the first row and 7 with
        /// three rows selects the third. An empty list leaves nothing selected.
        /// </summary>
        private void RefreshList(int selectIndex1)
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            for (int i = 0; i < _draft.Count; i++)
            {
                StructuralArchDoorType t = _draft[i];
                // Unnamed entries are labelled by their list position, e.g. "Door 3".
                string nm = t != null && !string.IsNullOrEmpty(t.Name) ? t.Name : ("Door " + (i + 1));
                string lt = ArchDoorTypeSketch.LeafTypeLabel(t != null ? t.LeafCount : 1);
                _list.Items.Add(nm + "  —  " + lt);
            }
            _list.EndUpdate();
            int ix = selectIndex1 - 1;
            if (ix < 0) ix = 0;
            if (ix >= _list.Items.Count) ix = _list.Items.Count - 1;
            if (ix >= 0) _list.SelectedIndex = ix;
            UpdateDeleteEnabled();
        }

        private int SelectedDraftIndex()
        {
            return _list.SelectedIndex;
        }

        private void UpdateDeleteEnabled()
        {
            // Needs mutation rights, more than one entry and a selected row.
            bool canDelete = ArchOpeningSupport.CanMutateOpenings() && _draft.Count > 1 && SelectedDraftIndex() >= 0;
            _delete.Enabled = canDelete;
        }

        private void DeleteSelected()
        {
            if (!ArchOpeningSupport.CanMutateOpenings()) return;
            int ix = SelectedDraftIndex();
            if (ix < 0 || ix >= _draft.Count) return;
            // Repeats the one-type-minimum check in case the button state is out of date.
            if (_draft.Count <= 1)
            {
                MessageBox.Show(this,
                    L("يجب الإبقاء على نوع باب واحد على الأقل.", "Keep at least one door type.", "Должен остаться хотя бы один тип двери."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            StructuralArchDoorType dt = _draft[ix];
            string nm = dt != null && !string.IsNullOrEmpty(dt.Name) ? dt.Name : ("Door " + (ix + 1));
            // Entries added in this dialog have Index 0 and skip the usage count.
            int typeIdx = dt != null ? dt.Index : 0;
            int usedInModel = typeIdx > 0 ? ArchOpeningSupport.CountDoorsUsingType(typeIdx) : 0;
            if (usedInModel > 0)
            {
                MessageBox.Show(this,
                    L("لا يمكن حذف النوع «" + nm + "» لأنه مستخدم في النموذج (" + usedInModel + " باب).",
                      "Cannot delete type \"" + nm + "\" because it is used in the model (" + usedInModel + " door(s)).",
                      "Нельзя удалить тип «" + nm + "»: он используется в модели (" + usedInModel + " дверей)."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult dr = MessageBox.Show(this,
                L("حذف النوع «" + nm + "»؟", "Delete type \"" + nm + "\"?", "Удалить тип «" + nm + "»?"),
                Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr != DialogResult.Yes) return;
            _draft.RemoveAt(ix);
            // Selects the entry that moved into the removed slot, or the new last one. Deleting
            // row 3 of 3 (ix=2) gives sel1=3, which is clamped to 2.
            int sel1 = ix + 1;
            if (sel1 > _draft.Count) sel1 = _draft.Count;
            RefreshList(sel1);
        }

        private void EditSelected()
        {
            int ix = SelectedDraftIndex();
            if (ix < 0 || ix >= _draft.Count) return;
            using (var dlg = new ArchDoorTypeEditForm(_draft[ix]))
            {
                dlg.Owner = this;
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.ResultType == null) return;
                // The store index is saved and written back after CopyTo, so the entry keeps its
                // own Index whatever CopyTo copies from the dialog's result.
                int keepIdx = _draft[ix].Index;
                ArchDoorTypeSketch.CopyTo(dlg.ResultType, _draft[ix]);
                _draft[ix].Index = keepIdx;
                // The entry itself is left out of the comparison so its unchanged name does not
                // clash with itself.
                _draft[ix].Name = ArchDoorTypeSketch.UniqueName(WithSkip(_draft, ix), _draft[ix].Name);
                RefreshList(ix + 1);
            }
        }

        private void DuplicateSelected()
        {
            int ix = SelectedDraftIndex();
            if (ix < 0 || ix >= _draft.Count) return;
            StructuralArchDoorType addition = ArchDoorTypeSketch.Clone(_draft[ix]);
            // Made unique before the dialog opens, and again after it closes, because the user may
            // type a name already in use.
            addition.Name = ArchDoorTypeSketch.UniqueName(_draft, addition.Name);
            addition.Index = 0;
            using (var dlg = new ArchDoorTypeEditForm(addition))
            {
                dlg.Owner = this;
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.ResultType == null) return;
                StructuralArchDoorType final = ArchDoorTypeSketch.Clone(dlg.ResultType);
                final.Name = ArchDoorTypeSketch.UniqueName(_draft, final.Name);
                final.Index = 0;
                _draft.Add(final);
                RefreshList(_draft.Count);
            }
        }

        private void CreateNew()
        {
            StructuralArchDoorType addition = ArchDoorTypeSketch.CreateDefault(_draft.Count + 1, 1);
            addition.Name = ArchDoorTypeSketch.UniqueName(_draft, addition.Name);
            addition.Index = 0;
            using (var dlg = new ArchDoorTypeEditForm(addition))
            {
                dlg.Owner = this;
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.ResultType == null) return;
                StructuralArchDoorType final = ArchDoorTypeSketch.Clone(dlg.ResultType);
                final.Name = ArchDoorTypeSketch.UniqueName(_draft, final.Name);
                final.Index = 0;
                _draft.Add(final);
                RefreshList(_draft.Count);
            }
        }

        private void CommitAndClose()
        {
            if (!ArchOpeningSupport.CanMutateOpenings()) return;
            if (_draft.Count < 1) return;
            // Runs before ReplaceDoorTypes, while the store still holds the old catalog, and
            // receives the draft with its loaded indices.
            ArchOpeningSupport.RemapDoorInstancesFromDraftCatalog(_draft);
            ArchOpeningStoreAccess.ReplaceDoorTypes(_draft);
            // The selection is clamped to 1..ArchDoorS.Number after replacement, so having no row
            // selected gives type 1.
            int sel = SelectedDraftIndex() + 1;
            if (sel < 1) sel = 1;
            if (sel > ArchDoorS.Number) sel = ArchDoorS.Number;
            ArchDoorS.Selected = sel;
            ArchDoorS.SelectedToDraw = sel;
            ArchOpeningSupport.ApplyTypeCatalogToModel();
            RefreshOwnerViews();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Builds a new list without the entry at position skip; if skip is out of range, every
        /// entry is kept.
        /// </summary>
        private static List<StructuralArchDoorType> WithSkip(List<StructuralArchDoorType> src, int skip)
        {
            var o = new List<StructuralArchDoorType>(src.Count);
            for (int i = 0; i < src.Count; i++)
                if (i != skip) o.Add(src[i]);
            return o;
        }

        /// <summary>
        /// Does nothing without a main form. Otherwise it rewrites temp files, rebuilds the arch
        /// wall surfaces, invalidates the mesh cache, renders the 2D, 3D and elevation views, then
        /// refreshes open render windows. Every exception is swallowed, so a failed redraw does not
        /// stop the commit from closing the dialog.
        /// </summary>
        private static void RefreshOwnerViews()
        {
            try
            {
                MainForm mf = null;
                var form = MainForm.TryGetMainForm();
                mf = form;
                if (mf == null) return;
                mf.MakeTempFiles(true);
                AmsDraw.MakeAllSurfaceArchWalls();
                try { OpenGL.Enhanced.EnhancedArchMeshCache.Invalidate(); } catch { }
                DROWcls dr = new DROWcls();
                dr.Render2d();
                dr.Render3d();
                dr.Renderelev();
                try { RenderForm.RefreshAllOpenAfterModelChange(); } catch { }
            }
            catch { }
        }

        private static string L(string ar, string en, string ru)
        {
            // 1 selects Arabic, 2 Russian and any other value English.
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }
    }
}
