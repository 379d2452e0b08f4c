using System.Windows.Forms;

namespace MIBEZO
{
    public partial class ColumnDesignerForm : Form
    {
    }
}
