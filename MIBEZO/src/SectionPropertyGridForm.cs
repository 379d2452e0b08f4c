/*
 * Hosts a categorized PropertyGrid over the given object in a resizable dialog with OK and Cancel
 * buttons. The grid writes edits straight into that object, so choosing Cancel only sets the
 * dialog result and does not undo them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MIBEZO
{
    public class SectionPropertyGridForm : Form
    {
        public SectionPropertyGridForm(string title, object selected)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 560);
            Font = new Font("Tahoma", 8.25f);

            PropertyGrid grid = new PropertyGrid();
            grid.Dock = DockStyle.Fill;
            grid.ToolbarVisible = false;
            grid.HelpVisible = true;
            grid.PropertySort = PropertySort.Categorized;
            grid.SelectedObject = selected;
            grid.LineColor = Color.Gainsboro;

            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 44;

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(230, 10);
            ok.Size = new Size(80, 26);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(318, 10);
            cancel.Size = new Size(80, 26);

            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            // The grid is added before the bottom panel, so the panel docks first and the grid
            // fills the space left above it.
            Controls.Add(grid);
            Controls.Add(bottom);
            // Enter and Escape close the dialog through these buttons, with OK or Cancel as its
            // result.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
