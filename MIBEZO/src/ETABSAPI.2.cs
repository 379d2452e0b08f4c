using System.Windows.Forms;
using ETABSv1;

namespace MIBEZO
{
    internal partial class ETABSAPI
    {
    }
}
