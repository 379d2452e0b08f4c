/*
 * A modal list of time-history functions held as drafts in the static TimeHistory store. The
 * constructor opens the edit session and the buttons only ever change drafts. After each change,
 * FillList rebuilds the list from DraftCount and DraftName. So a list row index is always the
 * draft index passed to GetDraft, SetDraft and DeleteDraft. The type combo only decides what kind
 * of function Add creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    // Define > Time History Functions: the function list over the TimeHistory draft. Add and
    // Modify open the editor (or the spectrum-matching dialog for matched histories), OK commits
    // the draft and Cancel drops it.
    public class TimeHistoryFunctionsForm : Form
    {
        private readonly ListBox _list;
        private readonly ComboBox _type;
        private readonly Button _add;
        private readonly Button _modify;
        private readonly Button _delete;
        private readonly Button _spectra;
        private readonly Button _ok;
        private readonly Button _cancel;

        public TimeHistoryFunctionsForm()
        {
            // Must run before any control reads draft counts or names, including the FillList call
            // at the end of the constructor.
            TimeHistory.BeginEdit();

            Text = ThText.S("Define Time History Functions", "تعريف دوال السجل الزمني", "Функции временных историй");
            AutoScaleMode = AutoScaleMode.Font;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(520, 300);

            _list = new ListBox(); _list.Location = new Point(12, 12); _list.Size = new Size(250, 276);
            _list.DoubleClick += delegate { Modify(); };

            _type = new ComboBox(); _type.Location = new Point(276, 12); _type.Size = new Size(232, 21);
            _type.DropDownStyle = ComboBoxStyle.DropDownList;
            // Items are added in type-code order. AddNew uses the selected index directly as a
            // type code, and TimeHistory.User is used directly as an index here.
            for (int t = TimeHistory.FromFile; t <= TimeHistory.Matched; t++) _type.Items.Add(TimeHistory.TypeName(t));
            _type.SelectedIndex = TimeHistory.User;

            _add = ButtonAt(276, 40, ThText.S("Add New Function...", "إضافة دالة جديدة...", "Добавить функцию..."));
            _add.Click += delegate { AddNew(); };
            _modify = ButtonAt(276, 70, ThText.S("Modify/Show Function...", "تعديل/عرض الدالة...", "Изменить/показать..."));
            _modify.Click += delegate { Modify(); };
            _delete = ButtonAt(276, 100, ThText.S("Delete Function", "حذف الدالة", "Удалить функцию"));
            _delete.Click += delegate { Delete(); };
            _spectra = ButtonAt(276, 140, ThText.S("Response Spectra...", "أطياف الاستجابة...", "Спектры ответа..."));
            // The spectra dialog is modal and is disposed when it closes. It does not touch the
            // function list.
            _spectra.Click += delegate { using (var f = new TimeHistorySpectrumForm()) f.ShowDialog(this); };

            _ok = ButtonAt(276, 264, ThText.S("OK", "موافق", "OK"));
            _ok.Width = 110;
            // Because this is also the AcceptButton, Enter commits the drafts the same way a click
            // does.
            _ok.Click += delegate { TimeHistory.Commit(); DialogResult = DialogResult.OK; Close(); };
            _cancel = ButtonAt(398, 264, ThText.S("Cancel", "إلغاء", "Отмена"));
            _cancel.Width = 110;
            // Setting DialogResult makes the button close the modal form without any handler
            // running, so Commit is never called on this path. CancelButton maps Escape to it.
            _cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _ok;
            CancelButton = _cancel;

            Controls.AddRange(new Control[] { _list, _type, _add, _modify, _delete, _spectra, _ok, _cancel });
            // Runs last because FillList sets the Enabled state of buttons that must already
            // exist.
            FillList(0);
        }

        private Button ButtonAt(int x, int y, string text)
        {
            Button b = new Button();
            b.Location = new Point(x, y); b.Size = new Size(232, 24);
            b.Text = text;
            b.UseVisualStyleBackColor = true;
            return b;
        }

        private void FillList(int select)
        {
            _list.Items.Clear();
            for (int i = 0; i < TimeHistory.DraftCount; i++) _list.Items.Add(TimeHistory.DraftName(i));
            // Keeps the requested selection inside the list. Example: after deleting row 2 of 3,
            // select 2 becomes min(2, 1) = 1, the new last row.
            if (_list.Items.Count > 0) _list.SelectedIndex = Math.Max(0, Math.Min(select, _list.Items.Count - 1));
            _modify.Enabled = _delete.Enabled = _list.Items.Count > 0;
            // Add is disabled once the draft count reaches MaxFunctions.
            _add.Enabled = TimeHistory.DraftCount < TimeHistory.MaxFunctions;
        }

        // Opens the dialog for the function's kind; returns the edited copy, or null when cancelled.
        private ThFunction Edit(ThFunction f, int draftIndex)
        {
            if (f.Type == TimeHistory.Matched)
            {
                using (var d = new TimeHistoryMatchForm(f, draftIndex))
                    return d.ShowDialog(this) == DialogResult.OK ? d.Function : null;
            }
            using (var d = new TimeHistoryEditorForm(f, draftIndex))
                return d.ShowDialog(this) == DialogResult.OK ? d.Function : null;
        }

        private void AddNew()
        {
            // The new function has no draft slot yet, so -1 is passed as its index. It is added
            // only if the editor returns OK.
            ThFunction f = Edit(TimeHistory.CreateDefault(_type.SelectedIndex), -1);
            if (f == null) return;
            TimeHistory.AddDraft(f);
            FillList(TimeHistory.DraftCount - 1);
        }

        private void Modify()
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            // The draft changes only through SetDraft after the editor returns OK. A cancelled
            // edit leaves the list as it was.
            ThFunction f = Edit(TimeHistory.GetDraft(i), i);
            if (f == null) return;
            TimeHistory.SetDraft(i, f);
            FillList(i);
        }

        private void Delete()
        {
            int i = _list.SelectedIndex;
            if (i < 0) return;
            // Deletes without confirmation. Re-filling at the same index selects the function that
            // moved up into that row, or the new last row.
            TimeHistory.DeleteDraft(i);
            FillList(i);
        }
    }
}
