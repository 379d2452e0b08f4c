using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// The Define dialog of one of the model's collections (materials, sections, load patterns,
    /// ...): the list of its items with Add, Modify and Delete. Add shows a draft in the property
    /// grid and hands it to the store on OK; Modify edits the stored item in the grid; Delete asks
    /// the store, which may refuse. The edits go straight into the model, so the caller keeps a
    /// copy of the model and puts it back when the dialog ends with Cancel (see
    /// MainForm.ShowDefineList).
    /// </summary>
    public class DefineListForm : Form
    {
        readonly Func<IList<string>> names;
        readonly Func<int, object> item;
        readonly Func<object> newDraft;
        readonly Func<object, string> add;
        readonly Func<int, string> delete;
        readonly ListBox list = new ListBox();
        readonly Button addButton = new Button();
        readonly Button modifyButton = new Button();
        readonly Button deleteButton = new Button();

        /// <summary>True once an item was added, modified or deleted.</summary>
        public bool Changed { get; private set; }

        /// <summary>Called with an item once Add has stored it or Modify has edited it; may be null.</summary>
        public System.Action<object> ItemStored { get; set; }

        /// <param name="names">The item names, the first for item 1.</param>
        /// <param name="item">The stored item of a 1-based index, shown by Modify.</param>
        /// <param name="newDraft">A new unstored item for Add; null when the collection takes no new items.</param>
        /// <param name="add">Stores a draft; the reason when it is refused, otherwise null.</param>
        /// <param name="delete">Deletes the item of a 1-based index; the reason when it is refused, otherwise null. Null when items cannot be deleted here.</param>
        public DefineListForm(string title, Func<IList<string>> names, Func<int, object> item,
            Func<object> newDraft, Func<object, string> add, Func<int, string> delete)
        {
            this.names = names;
            this.item = item;
            this.newDraft = newDraft;
            this.add = add;
            this.delete = delete;

            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 320);
            Font = new Font("Tahoma", 8.25f);

            list.Location = new Point(12, 12);
            list.Size = new Size(250, 296);
            list.IntegralHeight = false;
            list.DoubleClick += (s, e) => ModifySelected();

            addButton.Text = UiLang.T("Add...", "إضافة...", "Добавить...");
            addButton.Location = new Point(276, 12);
            addButton.Size = new Size(112, 26);
            addButton.Enabled = newDraft != null && add != null;
            addButton.Click += (s, e) => AddNew();

            modifyButton.Text = UiLang.T("Modify...", "تعديل...", "Изменить...");
            modifyButton.Location = new Point(276, 44);
            modifyButton.Size = new Size(112, 26);
            modifyButton.Click += (s, e) => ModifySelected();

            deleteButton.Text = UiLang.T("Delete", "حذف", "Удалить");
            deleteButton.Location = new Point(276, 76);
            deleteButton.Size = new Size(112, 26);
            deleteButton.Enabled = delete != null;
            deleteButton.Click += (s, e) =>
            {
                string error = DeleteItem(list.SelectedIndex + 1);
                if (error != null) UiLang.MsgError(error, error, error);
            };

            Button ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK, Location = new Point(276, 250), Size = new Size(112, 26) };
            Button cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel, Location = new Point(276, 282), Size = new Size(112, 26) };

            Controls.AddRange(new Control[] { list, addButton, modifyButton, deleteButton, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            FillList();
        }

        /// <summary>The listed names, the first for item 1.</summary>
        public IList<string> ItemNames => names();

        /// <summary>A new unstored item as Add shows it; null when the collection takes no new items.</summary>
        public object CreateDraft()
        {
            return newDraft?.Invoke();
        }

        /// <summary>Stores a draft; the reason when it is refused (nothing is stored then), otherwise null.</summary>
        public string AddDraft(object draft)
        {
            if (add == null || draft == null) return UiLang.T("Nothing to add.", "لا شيء للإضافة.", "Нечего добавлять.");
            string error = add(draft);
            if (error != null) return error;
            ItemStored?.Invoke(draft);
            Changed = true;
            FillList();
            list.SelectedIndex = list.Items.Count - 1;
            return null;
        }

        /// <summary>Deletes the item of a 1-based index; the reason when it is refused, otherwise null.</summary>
        public string DeleteItem(int index)
        {
            if (delete == null) return UiLang.T("These items cannot be deleted here.", "لا يمكن حذف هذه العناصر هنا.", "Эти элементы нельзя удалить здесь.");
            if (index < 1 || index > list.Items.Count) return UiLang.T("Select an item first.", "حدد عنصراً أولاً.", "Сначала выберите элемент.");
            string error = delete(index);
            if (error != null) return error;
            Changed = true;
            FillList();
            return null;
        }

        /// <summary>
        /// Adds a button under Delete for the selected item, enabled where <paramref name="enabled"/>
        /// holds for it; <paramref name="click"/> edits the item of a 1-based index and returns
        /// true when it changed something.
        /// </summary>
        public void AddItemButton(string text, Func<int, bool> enabled, Func<int, bool> click)
        {
            Button button = new Button { Text = text, Location = new Point(276, 108), Size = new Size(112, 40) };
            button.Click += (s, e) => { if (list.SelectedIndex >= 0 && click(list.SelectedIndex + 1)) Changed = true; };
            EventHandler update = (s, e) => button.Enabled = list.SelectedIndex >= 0 && enabled(list.SelectedIndex + 1);
            list.SelectedIndexChanged += update;
            update(null, EventArgs.Empty);
            Controls.Add(button);
        }

        void AddNew()
        {
            object draft = CreateDraft();
            if (draft == null) return;
            using (var form = new SectionPropertyGridForm(Text, draft))
            {
                if (form.ShowDialog(this) != DialogResult.OK) return;
            }
            string error = AddDraft(draft);
            if (error != null) UiLang.MsgError(error, error, error);
        }

        void ModifySelected()
        {
            int index = list.SelectedIndex + 1;
            object selected = index >= 1 ? item(index) : null;
            if (selected == null) return;
            using (var form = new SectionPropertyGridForm(Text, selected))
                form.ShowDialog(this);
            ItemStored?.Invoke(selected);
            // The grid wrote into the item while it was open, even when it was cancelled.
            Changed = true;
            FillList();
            if (index <= list.Items.Count) list.SelectedIndex = index - 1;
        }

        void FillList()
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (string name in names())
                list.Items.Add(name ?? "");
            list.EndUpdate();
            modifyButton.Enabled = list.Items.Count > 0;
            if (list.Items.Count > 0 && list.SelectedIndex < 0) list.SelectedIndex = 0;
        }
    }
}
