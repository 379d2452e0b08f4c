/*
 * A modal dialog that lists the door type catalogue straight from the live store, lets the user
 * edit or duplicate a type in place, and assigns the chosen type to doors through Apply. The
 * constructor reads the given door's current type to preselect a row, and RefreshList rebuilds one
 * row per slot up to ArchDoorS.Number. Edit writes into the stored type, marks the store dirty,
 * pushes the catalogue to the model and redraws the views. Duplicate adds a new store slot but
 * only rebuilds the list. Apply passes the one-based type index and the door index to
 * AssignSelectedDoorsType, then redraws the views.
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
    /// Pick a door TYPE (catalog). Apply assigns the chosen type through AssignSelectedDoorsType.
    /// </summary>
    public class ArchDoorTypePickForm : Form
    {
        private readonly int _doorIndex;
        private readonly ListBox _list;
        private readonly Button _edit;
        private readonly Button _dup;
        private readonly Button _close;
        private readonly Button _apply;

        public ArchDoorTypePickForm(int doorIndex)
        {
            // One-based index of the door whose type is preselected; it is also passed to
            // AssignSelectedDoorsType on Apply.
            _doorIndex = doorIndex;
            Text = L("أنواع الأبواب", "Door types", "Типы дверей");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            // Layout is forced left-to-right whatever the label language is.
            RightToLeft = RightToLeft.No;
            RightToLeftLayout = false;
            ClientSize = new Size(480, 340);

            _list = new ListBox { Location = new Point(12, 12), Size = new Size(320, 270) };
            Controls.Add(_list);

            const int x = 348;
            int y = 12;
            const int w = 118;
            const int h = 28;
            const int gap = 8;
            _edit = Btn(L("تعديل", "Edit", "Изменить"), x, y, w, (s, e) => EditSelected());
            y += h + gap;
            _dup = Btn(L("إنشاء نسخة", "Duplicate", "Копия"), x, y, w, (s, e) => DuplicateSelected());

            _close = Btn(L("إغلاق", "Close", "Закрыть"), 230, 298, 110, (s, e) => { DialogResult = DialogResult.Cancel; Close(); });
            _apply = Btn(L("تطبيق", "Apply", "Применить"), 348, 298, 118, (s, e) => ApplyAndClose());
            CancelButton = _close;
            AcceptButton = _apply;
            // Permission is read once here. Close stays enabled so the dialog can always be
            // dismissed. Edit and Duplicate check the permission again when clicked, while Apply
            // relies on its button being disabled.
            bool mut = ArchOpeningSupport.CanMutateOpenings();
            _edit.Enabled = mut;
            _dup.Enabled = mut;
            _apply.Enabled = mut;

            // Type 1 is the fallback when the door cannot be read or has a DoorTypeIndex below 1.
            // A door with DoorTypeIndex 3 preselects the third row.
            int selType = 1;
            StructuralShellArchDoor d;
            if (ArchOpeningStoreAccess.TryGetDoor(_doorIndex, out d) && d != null && d.DoorTypeIndex >= 1)
                selType = d.DoorTypeIndex;
            RefreshList(selType);
        }

        private Button Btn(string text, int x, int y, int w, EventHandler click)
        {
            var b = new Button { Text = text, Location = new Point(x, y), Width = w, Height = 28 };
            b.Click += click;
            Controls.Add(b);
            return b;
        }

        /// <summary>
        /// One-based store index of the selected row, or 0 when nothing is selected.
        /// </summary>
        private int SelectedTypeIndex()
        {
            // ListBox reports -1 when nothing is selected, which gives 0 here. Callers treat 0 as
            // no choice.
            return _list.SelectedIndex + 1;
        }

        /// <summary>
        /// Unlike ArchDoorTypesForm, this list reads the live store directly, so row i+1 is always
        /// store type i+1, and missing slots still get a row.
        /// </summary>
        private void RefreshList(int selectIndex1)
        {
            // This runs before ArchDoorS.Number is read, so any default types it adds get rows.
            ArchOpeningStoreAccess.EnsureDefaultDoorTypes();
            _list.BeginUpdate();
            _list.Items.Clear();
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                // A slot with no stored type keeps this placeholder and gets no leaf label, so an
                // empty slot 4 shows just "Door 4".
                string nm = "Door " + i;
                StructuralArchDoorType t;
                if (ArchOpeningStoreAccess.TryGetDoorType(i, out t) && t != null)
                {
                    if (!string.IsNullOrEmpty(t.Name)) nm = t.Name;
                    nm += "  —  " + ArchDoorTypeSketch.LeafTypeLabel(t.LeafCount);
                }
                _list.Items.Add(nm);
            }
            _list.EndUpdate();
            // A zero or negative request selects the first row, and one past the end selects the
            // last. On an empty list ix ends at -1 and nothing is selected.
            int ix = selectIndex1 - 1;
            if (ix < 0) ix = 0;
            if (ix >= _list.Items.Count) ix = _list.Items.Count - 1;
            if (ix >= 0) _list.SelectedIndex = ix;
        }

        /// <summary>
        /// Edits are written straight into the stored type, with no draft, and the model and views
        /// refresh at once.
        /// </summary>
        private void EditSelected()
        {
            if (!ArchOpeningSupport.CanMutateOpenings()) return;
            int tix = SelectedTypeIndex();
            StructuralArchDoorType existing;
            // A tix of 0 means no row is selected.
            if (tix < 1 || !ArchOpeningStoreAccess.TryGetDoorType(tix, out existing) || existing == null) return;
            using (var dlg = new ArchDoorTypeEditForm(existing))
            {
                dlg.Owner = this;
                // The stored type is changed only after OK, so cancelling the editor leaves it as
                // it was.
                if (dlg.ShowDialog(this) != DialogResult.OK || dlg.ResultType == null) return;
                // A stored Index of 0 or less falls back to the row position so the type keeps its
                // slot.
                int keepIdx = existing.Index > 0 ? existing.Index : tix;
                ArchDoorTypeSketch.CopyTo(dlg.ResultType, existing);
                existing.Index = keepIdx;
                // Uniqueness is checked against every other live slot, and this slot is skipped so
                // its own name does not clash with itself.
                existing.Name = ArchDoorTypeSketch.UniqueName(LiveTypesSkip(keepIdx), existing.Name);
                ArchOpeningStoreAccess.MarkDirty();
                // The catalogue is pushed to the model and the views are redrawn before the list
                // is rebuilt under the same slot.
                ArchOpeningSupport.ApplyTypeCatalogToModel();
                RefreshViews();
                RefreshList(keepIdx);
            }
        }

        private void DuplicateSelected()
        {
            if (!ArchOpeningSupport.CanMutateOpenings()) return;
            int tix = SelectedTypeIndex();
            StructuralArchDoorType src;
            if (tix < 1 || !ArchOpeningStoreAccess.TryGetDoorType(tix, out src) || src == null) return;
            StructuralArchDoorType addition = ArchDoorTypeSketch.Clone(src);
            // The source type is still in the live list, so the copy always gets a name different
            // from the original.
            addition.Name = ArchDoorTypeSketch.UniqueName(LiveTypes(), addition.Name);
            // The copy is saved to the store before the editor opens, so cancelling the editor
            // still leaves the duplicate in the catalogue.
            ArchDoorS.Number++;
            // The new slot is the incremented count. With four types, the copy goes into slot 5.
            int newIx = ArchDoorS.Number;
            // The editor works on this store object directly, so the slot itself is what it starts
            // from.
            StructuralArchDoorType slot = ArchOpeningStoreAccess.EnsureDoorType(newIx);
            ArchDoorTypeSketch.CopyTo(addition, slot);
            slot.Index = newIx;
            slot.Name = addition.Name;
            ArchOpeningStoreAccess.MarkDirty();
            RefreshList(newIx);
            using (var dlg = new ArchDoorTypeEditForm(slot))
            {
                dlg.Owner = this;
                if (dlg.ShowDialog(this) == DialogResult.OK && dlg.ResultType != null)
                {
                    // CopyTo may overwrite Index and Name, so both are restored after it. The name
                    // check skips the new slot only.
                    ArchDoorTypeSketch.CopyTo(dlg.ResultType, slot);
                    slot.Index = newIx;
                    slot.Name = ArchDoorTypeSketch.UniqueName(LiveTypesSkip(newIx), slot.Name);
                    ArchOpeningStoreAccess.MarkDirty();
                }
            }
            // The list is rebuilt again to show any name the editor changed. Unlike Edit, no model
            // apply or view refresh happens here.
            RefreshList(newIx);
        }

        /// <summary>
        /// The form only closes when the assignment reports success; otherwise it stays open.
        /// </summary>
        private void ApplyAndClose()
        {
            int tix = SelectedTypeIndex();
            if (tix < 1) return;
            // The door index from the constructor goes along with the type, so the assignment can
            // involve that door as well as the selection.
            if (!ArchOpeningSupport.AssignSelectedDoorsType(tix, _doorIndex)) return;
            RefreshViews();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Gathers the stored types in slot order and leaves out empty slots. Its only use is as
        /// the comparison set for name uniqueness.
        /// </summary>
        private static List<StructuralArchDoorType> LiveTypes()
        {
            var list = new List<StructuralArchDoorType>();
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                StructuralArchDoorType t;
                if (ArchOpeningStoreAccess.TryGetDoorType(i, out t) && t != null)
                    list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// Same as LiveTypes but leaves out one slot, so a type being renamed is not compared with
        /// itself.
        /// </summary>
        private static List<StructuralArchDoorType> LiveTypesSkip(int skipIndex1)
        {
            var list = new List<StructuralArchDoorType>();
            for (int i = 1; i <= ArchDoorS.Number; i++)
            {
                if (i == skipIndex1) continue;
                StructuralArchDoorType t;
                if (ArchOpeningStoreAccess.TryGetDoorType(i, out t) && t != null)
                    list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// If there is no main form it returns quietly. Otherwise it regenerates temp files and
        /// wall surfaces, invalidates the mesh cache, renders the 2D, 3D and elevation views, then
        /// refreshes open render forms. Every exception is swallowed so the calling handler carries
        /// on.
        /// </summary>
        private static void RefreshViews()
        {
            try
            {
                var form = MainForm.TryGetMainForm();
                MainForm mf = form;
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

        /// <summary>
        /// TheLanguage 1 picks the first string and 2 the third. Any other value, including 0,
        /// falls back to the English text.
        /// </summary>
        private static string L(string ar, string en, string ru)
        {
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }
    }
}
