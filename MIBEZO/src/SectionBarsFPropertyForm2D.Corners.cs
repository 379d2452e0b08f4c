using System.Windows.Forms;

namespace MIBEZO
{
    public partial class SectionBarsFPropertyForm2D : Form
    {
        // Per-corner multipliers that move a corner bar inward from an outline corner. Corners are
        // numbered 1 top-left, 2 top-right, 3 bottom-right, 4 bottom-left (Y grows upward), so x
        // moves right at corners 1 and 4 and left at 2 and 3, and y moves down at corners 1 and 2
        // and up at 3 and 4. Slot 0 is unused.
        private static readonly double[] CrnrX = { 0, 1, -1, -1, 1 };
        private static readonly double[] CrnrY = { 0, -1, -1, 1, 1 };
    }
}
