/*
 * Static settlement settings shared by every instance; FootingSettlementProjectFileIo saves and
 * loads them in this field order, falling back to these same defaults.
 */
using System.Windows.Forms;

using System.Drawing.Drawing2D;
using System.IO.Ports;

namespace MIBEZO
{
    partial class forFootingDesigner
    {
        public static int SettlementMaxCycles = 5;
        public static double SettlementTolMm = 0.1;
        /// <summary>
        /// Stored and parsed as an integer, not a bool; a blank or unparsable line falls back to 0.
        /// </summary>
        public static int ApplySettlementCap = 0;
        public static double CapSettlementMm = 50.0;
        public static double WarnDifferentialMm = 25.0;
    }
}
