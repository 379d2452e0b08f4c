/*
 * Edits the shared project details in DrawingSheetStore.Info through a two-column dialog of text
 * boxes. AddField builds each row together with a setter for one Info property. The setters are
 * kept in _fields and run only when OK is clicked, so Cancel leaves Info as it was. After storing,
 * the project is marked changed and DrawingSheetStore is told to raise its change notice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MIBEZO
{
    /// <summary>
    /// Edits the project's title-block details (DrawingSheetStore.Info) shown on every sheet.
    /// </summary>
    public class ProjectInformationForm : Form
    {
        /// <summary>
        /// Pairs each text box with the setter that writes its text into Info; the list order is
        /// the row order.
        /// </summary>
        private readonly List<KeyValuePair<TextBox, Action<string>>> _fields = new List<KeyValuePair<TextBox, Action<string>>>();

        public ProjectInformationForm()
        {
            Text = UiLang.T("Project Information", "معلومات المشروع", "Сведения о проекте");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            // The setters below capture this Info object, so OK writes into the same object that
            // was read here.
            ProjectInformation info = DrawingSheetStore.Info;
            var grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
            AddField(grid, UiLang.T("Project name", "اسم المشروع", "Название проекта"), info.ProjectName, v => info.ProjectName = v);
            AddField(grid, UiLang.T("Project number", "رقم المشروع", "Номер проекта"), info.ProjectNumber, v => info.ProjectNumber = v);
            AddField(grid, UiLang.T("Client", "العميل", "Заказчик"), info.ClientName, v => info.ClientName = v);
            AddField(grid, UiLang.T("Address", "العنوان", "Адрес"), info.Address, v => info.Address = v);
            AddField(grid, UiLang.T("Company", "الشركة", "Организация"), info.CompanyName, v => info.CompanyName = v);
            AddField(grid, UiLang.T("Drawn by", "رسم بواسطة", "Разработал"), info.DrawnBy, v => info.DrawnBy = v);
            AddField(grid, UiLang.T("Checked by", "دقق بواسطة", "Проверил"), info.CheckedBy, v => info.CheckedBy = v);
            AddField(grid, UiLang.T("Approved by", "اعتمد بواسطة", "Утвердил"), info.ApprovedBy, v => info.ApprovedBy = v);
            AddField(grid, UiLang.T("Date", "التاريخ", "Дата"), info.DateText, v => info.DateText = v);
            AddField(grid, UiLang.T("Revision", "المراجعة", "Ревизия"), info.Revision, v => info.Revision = v);
            // The final true argument gives Notes the only multi-line box, 60 pixels high with a
            // vertical scroll bar.
            AddField(grid, UiLang.T("Notes", "ملاحظات", "Примечания"), info.Notes, v => info.Notes = v, true);

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            var ok = new Button { Text = UiLang.T("OK", "موافق", "ОК"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = UiLang.T("Cancel", "إلغاء", "Отмена"), DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            grid.Controls.Add(buttons, 0, grid.RowCount);
            grid.SetColumnSpan(buttons, 2);
            grid.RowCount++;
            Controls.Add(grid);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void AddField(TableLayoutPanel grid, string label, string value, Action<string> store, bool multiline = false)
        {
            // A null property shows as an empty box, and on OK that field is then stored as an
            // empty string rather than null.
            var box = new TextBox { Text = value ?? "", Dock = DockStyle.Fill };
            if (multiline)
            {
                box.Multiline = true;
                box.Height = 60;
                box.ScrollBars = ScrollBars.Vertical;
            }
            grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 6, 3) }, 0, grid.RowCount);
            grid.Controls.Add(box, 1, grid.RowCount);
            grid.RowCount++;
            // The pair is recorded so Ok_Click can write the box's text back.
            _fields.Add(new KeyValuePair<TextBox, Action<string>>(box, store));
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // Every field is written in row order, whether or not it was changed.
            foreach (var f in _fields) f.Value(f.Key.Text);
            // The details are saved with the project, so the project counts as changed.
            Myglobals.TheFileIsChanged = 1;
            // Any exception from RaiseChanged is caught, so the dialog still closes with OK after
            // the details are stored.
            try { DrawingSheetStore.RaiseChanged(); } catch { }
        }
    }
}
