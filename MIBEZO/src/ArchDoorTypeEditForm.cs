/*
 * Shows one door type for editing: the constructor passes the caller's type through
 * ArchDoorTypeSketch.Clone and Normalize into _working, and all edits go to _working rather than
 * to source. Load fills the name, leaf-type list and five numeric boxes from _working while
 * _loading is set. Each edit repaints the preview panel, and its Paint handler reads the fields
 * back into _working before drawing, so the sketch follows the typed values. OK reads the fields
 * once more, rejects a blank name and publishes ResultType; Cancel leaves ResultType null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MIBEZO.Classes;

namespace MIBEZO
{
    /// <summary>
    /// Edit one door type: preview and catalog fields.
    /// </summary>
    public class ArchDoorTypeEditForm : Form
    {
        private readonly StructuralArchDoorType _working;
        private readonly TextBox _name;
        private readonly TextBox _width;
        private readonly TextBox _height;
        private readonly TextBox _thickness;
        private readonly TextBox _depth;
        private readonly TextBox _swing;
        private readonly ComboBox _leafType;
        private readonly Panel _preview;
        /// <summary>
        /// True only while LoadFieldsFromWorking assigns the controls, so the change handlers skip
        /// their repaint for every field and one Invalidate follows instead.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// Assigned only by AcceptEdit, so it stays null after Cancel or after closing the window;
        /// callers check it together with DialogResult.OK.
        /// </summary>
        public StructuralArchDoorType ResultType { get; private set; }

        public ArchDoorTypeEditForm(StructuralArchDoorType source)
        {
            _working = ArchDoorTypeSketch.Clone(source);
            ArchDoorTypeSketch.Normalize(_working);

            Text = L("خصائص نوع الباب", "Door Type", "Тип двери");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 420);
            // Language 1 is the one L resolves to the Arabic text, so the layout is mirrored for
            // it.
            if (Myglobals.TheLanguage == 1)
                RightToLeft = RightToLeft.Yes;

            // Labels sit at x=16 and inputs at x=134 (16+118), with rows 28 apart from y=12, so
            // the seven rows run from 12 down to 180 (12+6×28).
            const int pad = 16, top = 12, row = 28, labW = 118, boxW = 96;
            int y = top;
            Controls.Add(Lbl(L("الاسم", "Name", "Имя"), pad, y));
            _name = Tb(pad + labW, y, 180);
            Controls.Add(_name);
            y += row;

            Controls.Add(Lbl(L("النوع", "Type", "Тип"), pad, y));
            _leafType = new ComboBox { Location = new Point(pad + labW, y), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
            // Item order is the mapping: index 0 means one leaf and index 1 means two.
            // LoadFieldsFromWorking and ReadFieldsToWorking both rely on it.
            _leafType.Items.Add(ArchDoorTypeSketch.LeafTypeLabel(1));
            _leafType.Items.Add(ArchDoorTypeSketch.LeafTypeLabel(2));
            Controls.Add(_leafType);
            y += row;

            Controls.Add(Lbl(L("العرض", "Width", "Ширина"), pad, y));
            _width = Tb(pad + labW, y, boxW); Controls.Add(_width); y += row;
            Controls.Add(Lbl(L("الارتفاع", "Height", "Высота"), pad, y));
            _height = Tb(pad + labW, y, boxW); Controls.Add(_height); y += row;
            Controls.Add(Lbl(L("سماكة الدرفة", "Leaf thickness", "Толщина створки"), pad, y));
            _thickness = Tb(pad + labW, y, boxW); Controls.Add(_thickness); y += row;
            Controls.Add(Lbl(L("العمق", "Depth", "Глубина"), pad, y));
            _depth = Tb(pad + labW, y, boxW); Controls.Add(_depth); y += row;
            Controls.Add(Lbl(L("زاوية الفتح", "Swing (°)", "Угол открывания"), pad, y));
            _swing = Tb(pad + labW, y, boxW); Controls.Add(_swing); y += row;

            _preview = new Panel
            {
                Location = new Point(320, 12),
                Size = new Size(384, 360),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.White
            };
            // Parsing happens here, on every repaint. Text that does not parse keeps the previous
            // value, so the preview shows the last valid value.
            _preview.Paint += (s, e) =>
            {
                ReadFieldsToWorking();
                ArchDoorTypeSketch.DrawPreview(e.Graphics, _preview.ClientRectangle, _working);
            };
            Controls.Add(_preview);

            _leafType.SelectedIndexChanged += (s, e) =>
            {
                if (_loading) return;
                ReadFieldsToWorking();
                _preview.Invalidate();
            };
            foreach (var tb in new[] { _name, _width, _height, _thickness, _depth, _swing })
                tb.TextChanged += (s, e) => { if (!_loading) _preview.Invalidate(); };

            // DialogResult None stops the button from closing the form by itself, so AcceptEdit
            // can keep the dialog open when the name is blank.
            var ok = new Button { Text = L("موافق", "OK", "ОК"), Location = new Point(504, 382), Width = 88, DialogResult = DialogResult.None };
            ok.Click += (s, e) => AcceptEdit();
            var cancel = new Button { Text = L("إلغاء", "Cancel", "Отмена"), Location = new Point(600, 382), Width = 88, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            Load += (s, e) => LoadFieldsFromWorking();
        }

        private void LoadFieldsFromWorking()
        {
            _loading = true;
            _name.Text = _working.Name ?? "";
            // A normalized count of 2 selects index 1; any other count selects the one-leaf entry.
            _leafType.SelectedIndex = ArchDoorTypeSketch.NormalizedLeafCount(_working.LeafCount) == 2 ? 1 : 0;
            // "0.###" shows at most three decimals, e.g. 1.23456 becomes "1.235" and 0.9 stays
            // "0.9". Both this and TryParse use the current culture.
            _width.Text = _working.Width.ToString("0.###");
            _height.Text = _working.Height.ToString("0.###");
            _thickness.Text = _working.Thickness.ToString("0.###");
            _depth.Text = _working.Depth.ToString("0.###");
            _swing.Text = _working.SwingDegrees.ToString("0.###");
            _loading = false;
            _preview.Invalidate();
        }

        private void ReadFieldsToWorking()
        {
            _working.Name = _name.Text ?? "";
            // Index 1 gives two leaves; anything else, including -1 for no selection, gives one.
            _working.LeafCount = _leafType.SelectedIndex == 1 ? 2 : 1;
            double v;
            // A failed parse, e.g. "abc" or empty text, leaves that property unchanged rather than
            // setting it to zero.
            if (double.TryParse(_width.Text, out v)) _working.Width = v;
            if (double.TryParse(_height.Text, out v)) _working.Height = v;
            if (double.TryParse(_thickness.Text, out v)) _working.Thickness = v;
            if (double.TryParse(_depth.Text, out v)) _working.Depth = v;
            if (double.TryParse(_swing.Text, out v)) _working.SwingDegrees = v;
            // Runs after every read, so the preview and the accepted result both see normalized
            // values.
            ArchDoorTypeSketch.Normalize(_working);
        }

        private void AcceptEdit()
        {
            ReadFieldsToWorking();
            if (string.IsNullOrWhiteSpace(_working.Name))
            {
                MessageBox.Show(this, L("أدخل اسم النوع.", "Enter a type name.", "Введите имя типа."),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Passed through Clone, so ResultType is set from Clone's result rather than being
            // _working itself.
            ResultType = ArchDoorTypeSketch.Clone(_working);
            DialogResult = DialogResult.OK;
            Close();
        }

        private static Label Lbl(string text, int x, int y) => new Label { Text = text, Location = new Point(x, y), AutoSize = true };
        private static TextBox Tb(int x, int y, int w) => new TextBox { Location = new Point(x, y), Width = w };
        private static string L(string ar, string en, string ru)
        {
            // 1 selects Arabic, 2 Russian and any other value English.
            if (Myglobals.TheLanguage == 1) return ar;
            if (Myglobals.TheLanguage == 2) return ru;
            return en;
        }
    }
}
