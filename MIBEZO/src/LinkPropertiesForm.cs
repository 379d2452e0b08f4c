/*
 * A modal dialog for editing the model's link property definitions. It copies each stored property
 * into a private draft list and shows the names in a list box. Add, Copy, Modify and Delete change
 * only the drafts, using LinkPropertyDataForm for editing. OK renumbers the link elements and the
 * drawn selection to the drafts' new positions, then writes the drafts into store slots 1..Count.
 * Cancel closes with nothing written. When Myglobals.IfAnalysis is 1 the form only lets the user
 * view properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MIBEZO.Classes;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    public class LinkPropertiesForm : Form
    {
        /// <summary>
        /// Each draft lines up with the list box item at the same position, and every add or remove
        /// changes both. A draft's Index is the store slot it was loaded from; Copy sets it to 0
        /// for a draft not yet saved.
        /// </summary>
        private readonly List<StructuralLinkProperty> _drafts = new List<StructuralLinkProperty>();
        private readonly ListBox _list = new ListBox();
        private readonly Button _add = new Button();
        private readonly Button _copy = new Button();
        private readonly Button _modify = new Button();
        private readonly Button _delete = new Button();
        private readonly Button _ok = new Button();
        private readonly Button _cancel = new Button();
        private readonly Label _caption = new Label();

        /// <summary>
        /// UpdateButtons runs before the analysis-mode block, so that block has the last word.
        /// Later UpdateButtons calls in analysis mode touch only Modify, so Add, Copy, Delete and
        /// OK stay disabled.
        /// </summary>
        public LinkPropertiesForm()
        {
            Text = "Link Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 292);
            Font = new Font("Segoe UI", 9f);

            _caption.SetBounds(16, 12, 280, 18);
            _caption.Text = "Link Properties";

            _list.SetBounds(16, 34, 280, 200);
            _list.SelectedIndexChanged += (s, e) => UpdateButtons();

            _add.SetBounds(312, 34, 192, 28);
            _copy.SetBounds(312, 68, 192, 28);
            _modify.SetBounds(312, 102, 192, 28);
            _delete.SetBounds(312, 136, 192, 28);
            _ok.SetBounds(312, 206, 192, 28);
            _cancel.SetBounds(312, 240, 192, 28);
            _cancel.DialogResult = DialogResult.Cancel;
            CancelButton = _cancel;
            AcceptButton = _ok;

            _add.Click += AddClick;
            _copy.Click += CopyClick;
            _modify.Click += ModifyClick;
            _delete.Click += DeleteClick;
            _ok.Click += OkClick;

            Controls.AddRange(new Control[] { _caption, _list, _add, _copy, _modify, _delete, _ok, _cancel });
            ApplyLanguage();
            LoadDrafts();
            UpdateButtons();

            if (Myglobals.IfAnalysis == 1)
            {
                _add.Enabled = false;
                _copy.Enabled = false;
                _delete.Enabled = false;
                _ok.Enabled = false;
            }
        }

        /// <summary>
        /// Any language value other than 1 or 2 gets the English button texts, and the title and
        /// caption keep the English text set in the constructor.
        /// </summary>
        private void ApplyLanguage()
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "خصائص اللينك";
                _caption.Text = "خصائص اللينك";
                _add.Text = "إضافة خاصية جديدة";
                _copy.Text = "إضافة نسخة من الخاصية";
                _modify.Text = "تعديل/إظهار الخاصية";
                _delete.Text = "حذف الخاصية";
                _ok.Text = "إدخال";
                _cancel.Text = "إلغاء";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Свойства Link";
                _caption.Text = "Свойства Link";
                _add.Text = "Добавить новое свойство";
                _copy.Text = "Добавить копию свойства";
                _modify.Text = "Изменить/показать свойство";
                _delete.Text = "Удалить свойство";
                _ok.Text = "ОК";
                _cancel.Text = "Отмена";
            }
            else
            {
                _add.Text = "Add New Property...";
                _copy.Text = "Add Copy of Property...";
                _modify.Text = "Modify/Show Property...";
                _delete.Text = "Delete Property";
                _ok.Text = "OK";
                _cancel.Text = "Cancel";
            }
        }

        /// <summary>
        /// Slots are 1-based, 1..Count. A slot that can't be read is skipped. Both lists skip it,
        /// so they stay aligned. Drafts are clones, so edits don't reach the store before OK.
        /// </summary>
        private void LoadDrafts()
        {
            LinkStoreAccess.EnsureDefaultLinkProperty();

            int n = StructuralModelStore.Instance.Model.LinkProperties.Count;
            for (int i = 1; i <= n; i++)
            {
                if (!LinkStoreAccess.TryGetLinkProperty(i, out var src) || src == null) { continue; }
                StructuralLinkProperty copy = src.Clone();
                copy.Index = i;
                _drafts.Add(copy);
                _list.Items.Add(src.Name);
            }
            if (_list.Items.Count > 0) _list.SelectedIndex = 0;
        }

        /// <summary>
        /// has is false when nothing is selected, for example after the last item is deleted.
        /// </summary>
        private void UpdateButtons()
        {
            bool has = _list.SelectedIndex >= 0;
            if (Myglobals.IfAnalysis == 1) _modify.Enabled = has;
            else
            {
                _copy.Enabled = has;
                _modify.Enabled = has;
                _delete.Enabled = has;
            }
        }

        /// <summary>
        /// The seed is based on the draft count. With two drafts it is "Link3", and NextName adds a
        /// suffix if that name is taken.
        /// </summary>
        private void AddClick(object sender, EventArgs e)
        {
            StructuralLinkProperty draft = StructuralLinkProperty.CreateDefault(NextName("Link" + (_drafts.Count + 1)));
            if (!Edit(draft)) return;
            _drafts.Add(draft);
            _list.Items.Add(draft.Name);
            _list.SelectedIndex = _drafts.Count - 1;
        }

        /// <summary>
        /// The copy gets Index 0 so OK and Delete treat it as a new definition that no link uses
        /// yet.
        /// </summary>
        private void CopyClick(object sender, EventArgs e)
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            StructuralLinkProperty draft = _drafts[i].Clone();
            draft.Index = 0;
            draft.Name = NextName(draft.Name);
            if (!Edit(draft)) return;
            _drafts.Add(draft);
            _list.Items.Add(draft.Name);
            _list.SelectedIndex = _drafts.Count - 1;
        }

        /// <summary>
        /// The dialog edits a clone, so cancelling it leaves the draft untouched. The original is
        /// passed as except so its own name is not reported as a duplicate. In analysis mode the
        /// dialog only shows the property, and changes are dropped.
        /// </summary>
        private void ModifyClick(object sender, EventArgs e)
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            int index = _drafts[i].Index;
            StructuralLinkProperty draft = _drafts[i].Clone();
            if (!Edit(draft, _drafts[i])) return;
            if (Myglobals.IfAnalysis == 1) return;
            // Restores the store slot captured before editing, so OK still finds the links that
            // point at this property.
            draft.Index = index;
            _drafts[i] = draft;
            _list.Items[i] = draft.Name;
        }

        /// <summary>
        /// Only drafts loaded from the store (Index &gt; 0) are checked for use. Unsaved drafts can
        /// always be removed.
        /// </summary>
        private void DeleteClick(object sender, EventArgs e)
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            var sp = _drafts[i];
            string pname = (sp != null && !string.IsNullOrEmpty(sp.Name)) ? sp.Name : "Link" + (i + 1);
            int pix = sp != null ? sp.Index : 0;
            int n = pix > 0 ? LinkStoreAccess.CountElementsUsing(pix) : 0;
            if (n > 0)
            {
                string msgAr = "لا يمكن حذف التعريف «" + pname + "» لأنه مسند إلى " + n + " لينك/لينكات في النموذج.";
                string msgEn = "Cannot delete definition \"" + pname + "\" because it is assigned to " + n + " link(s) in the model.";
                string msgRu = "Нельзя удалить определение «" + pname + "»: оно назначено " + n + " связи/связям в модели.";
                // If UiLang fails, the fallback box shows Arabic for language 1 and English for
                // anything else.
                try { UiLang.MsgWarn(msgEn, msgAr, msgRu); }
                catch
                {
                    MessageBox.Show(this, Myglobals.TheLanguage == 1 ? msgAr : msgEn, Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                return;
            }
            _drafts.RemoveAt(i);
            _list.Items.RemoveAt(i);
            if (_list.Items.Count == 0) return;
            // Keeps the selection at the same position, or on the new last item when the last one
            // was removed.
            _list.SelectedIndex = Math.Min(i, _list.Items.Count - 1);
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK, in which case draft holds the edited
        /// values. names holds every other draft's name, for the dialog's duplicate check.
        /// </summary>
        private bool Edit(StructuralLinkProperty draft, StructuralLinkProperty except = null)
        {
            List<string> names = new List<string>();
            foreach (StructuralLinkProperty item in _drafts)
                if (!ReferenceEquals(item, except)) names.Add(item.Name);
            using (LinkPropertyDataForm form = new LinkPropertyDataForm(draft, names))
                return form.ShowDialog(this) == DialogResult.OK;
        }

        /// <summary>
        /// Names are compared case-sensitively. If "Link3" is taken, it tries "Link3_1", then
        /// "Link3_2", and so on up to _9999. After that it adds four characters from a new GUID.
        /// </summary>
        private string NextName(string seed)
        {
            string basename = string.IsNullOrWhiteSpace(seed) ? "Link" : seed.Trim();
            if (!NameTaken(basename)) return basename;
            for (int i = 1; i < 10000; i++)
            {
                string n = basename + "_" + i;
                if (!NameTaken(n)) return n;
            }
            return basename + "_" + Guid.NewGuid().ToString("N").Substring(0, 4);
        }

        private bool NameTaken(string name)
        {
            foreach (StructuralLinkProperty item in _drafts)
                if (string.Equals(item.Name, name, StringComparison.Ordinal)) return true;
            return false;
        }

        private void OkClick(object sender, EventArgs e)
        {
            // Drafts are written to slots 1..Count in list order, so after a delete the later
            // drafts move down one slot; links and the drawn selection follow their property there.
            for (int k = 1; k <= LinkElementStoreAccess.Count; k++)
            {
                if (!LinkElementStoreAccess.TryGet(k, out StructuralLinkElement link) || link == null) continue;
                // A link with no property (PropertyIndex 0 or less) is counted as using slot 1.
                // Example: drafts loaded from slots 1, 2 and 3, and slot 2 deleted. A link on slot
                // 3 matches list position 1 and becomes 2. A link whose slot matches no draft
                // keeps its old value.
                int slot = _drafts.FindIndex(d => d.Index == (link.PropertyIndex > 0 ? link.PropertyIndex : 1));
                if (slot >= 0) link.PropertyIndex = slot + 1;
            }
            int drawn = _drafts.FindIndex(d => d.Index == LinkProperty.SelectedToDraw);
            if (drawn >= 0) LinkProperty.SelectedToDraw = drawn + 1;
            // The slots are written only after links and the drawn selection have been remapped,
            // because the remapping matches on the old Index values of the drafts.
            StructuralModelCoordinator.EnsureLegacyLinkPropertySlots(_drafts.Count);
            for (int i = 0; i < _drafts.Count; i++)
                LinkStoreAccess.EnsureLinkProperty(i + 1).CopyFrom(_drafts[i]);
            // If every draft was deleted, the store still gets a default property.
            if (_drafts.Count < 1)
                LinkStoreAccess.EnsureDefaultLinkProperty();
            // Keeps the drawn property within 1..LinkProperty.Number, and the active selection
            // follows it.
            if (LinkProperty.SelectedToDraw < 1 || LinkProperty.SelectedToDraw > LinkProperty.Number)
                LinkProperty.SelectedToDraw = 1;
            LinkProperty.Selected = LinkProperty.SelectedToDraw;
            // Errors while refreshing the main form's property grid are ignored, so the dialog
            // still closes with OK after the store has been written.
            try
            {
                MainForm mf0 = MainForm.TryGetMainForm();
                if (mf0 != null && !mf0.IsDisposed && Myglobals.PropertyGridchoice == 26)
                    mf0.RefreshLinkPropertyGrid();
            }
            catch { }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
