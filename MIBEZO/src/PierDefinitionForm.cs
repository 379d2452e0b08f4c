/*
 * Dialog for adding, renaming and deleting names in PierLabelCatalog. It shows the catalog's Names
 * in a list box and uses one text box both to show the selected name and to type a new one. Each
 * edit goes to the catalog first, then sets Myglobals.TheFileIsChanged. The list is then rebuilt
 * from the catalog with Reload, which tries to keep the earlier selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>
    /// List editor for the pier label catalog.
    /// </summary>
    public class PierDefinitionForm : Form
    {
        readonly ListBox _list = new ListBox();
        readonly TextBox _name = new TextBox();
        readonly Button _add = new Button();
        readonly Button _rename = new Button();
        readonly Button _delete = new Button();
        readonly Button _close = new Button();

        public PierDefinitionForm()
        {
            Text = "Pier Labels";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(280, 320);
            Font = SystemFonts.MessageBoxFont;
            // Turning IntegralHeight off keeps the list at exactly the 180-pixel height set below
            // instead of snapping to whole rows.
            _list.IntegralHeight = false;

            _list.Location = new Point(12, 12);
            _list.Size = new Size(256, 180);
            _name.Location = new Point(12, 204);
            _name.Size = new Size(160, 22);
            _add.Location = new Point(180, 202);
            _add.Size = new Size(88, 24);
            _rename.Location = new Point(12, 240);
            _rename.Size = new Size(120, 26);
            _delete.Location = new Point(148, 240);
            _delete.Size = new Size(120, 26);
            _close.Location = new Point(180, 280);
            _close.Size = new Size(88, 26);

            _add.Click += (a, b) => OnAdd();
            _rename.Click += (a, b) => OnRename();
            _delete.Click += (a, b) => OnDelete();
            _close.Click += (a, b) => Close();
            _list.SelectedIndexChanged += (a, b) => SyncName();

            Controls.Add(_list);
            Controls.Add(_name);
            Controls.Add(_add);
            Controls.Add(_rename);
            Controls.Add(_delete);
            Controls.Add(_close);
            ApplyLanguage();
            Reload();
        }

        /// <summary>
        /// TheLanguage values 1 and 2 select other caption sets. Any other value gets English
        /// button text, and the title keeps the English text set in the constructor.
        /// </summary>
        void ApplyLanguage()
        {
            if (Myglobals.TheLanguage == 1)
            {
                Text = "تعريفات الركائز";
                _add.Text = "إضافة";
                _rename.Text = "إعادة تسمية";
                _delete.Text = "حذف";
                _close.Text = "إغلاق";
            }
            else if (Myglobals.TheLanguage == 2)
            {
                Text = "Метки пилонов";
                _add.Text = "Добавить";
                _rename.Text = "Переименовать";
                _delete.Text = "Удалить";
                _close.Text = "Закрыть";
            }
            else
            {
                _add.Text = "Add";
                _rename.Text = "Rename";
                _delete.Text = "Delete";
                _close.Text = "Close";
            }
        }

        /// <summary>
        /// Reselection is by string value. After a rename or delete the remembered name is gone, so
        /// nothing ends up selected. The first row is selected only when nothing was selected
        /// before and the list is not empty.
        /// </summary>
        void Reload()
        {
            var previous = _list.SelectedItem as string;
            _list.Items.Clear();
            for (int i = 0; i < PierLabelCatalog.Names.Count; i++) _list.Items.Add(PierLabelCatalog.Names[i]);
            if (previous != null)
            {
                int idx = _list.Items.IndexOf(previous);
                if (idx >= 0) _list.SelectedIndex = idx;
            }
            else if (_list.Items.Count > 0) _list.SelectedIndex = 0;
        }

        /// <summary>
        /// A null selection, such as during Items.Clear, leaves the text box alone, so typed text
        /// survives list rebuilds.
        /// </summary>
        void SyncName()
        {
            string s = _list.SelectedItem as string;
            if (s != null) _name.Text = s;
        }

        void OnAdd()
        {
            // A false result from Add stops here, so a rejected name neither marks the file
            // changed nor alters the list.
            if (!PierLabelCatalog.Add(_name.Text)) return;
            Myglobals.TheFileIsChanged = 1;
            Reload();
            _list.SelectedIndex = _list.Items.Count - 1;
        }

        void OnRename()
        {
            string old = _list.SelectedItem as string;
            if (old == null) return;
            // Reload searches for the old name, so after a successful rename the list shows no
            // selection.
            PierLabelCatalog.Rename(old, _name.Text);
            Myglobals.TheFileIsChanged = 1;
            Reload();
        }

        void OnDelete()
        {
            string old = _list.SelectedItem as string;
            if (old == null) return;
            PierLabelCatalog.Remove(old);
            Myglobals.TheFileIsChanged = 1;
            // The box is cleared before Reload because the deleted name can't be reselected, and
            // SyncName won't overwrite it.
            _name.Text = string.Empty;
            Reload();
        }
    }
}
