// Stand-in for ETABSv1.Helper (ETABS API): creates the program object. ETABS is not installed
// here, so creating the program object fails as COM activation fails for a class that is not
// registered; callers report that the program cannot be started.
using System.Runtime.InteropServices;

namespace ETABSv1
{
    public partial class Helper
    {
        // REGDB_E_CLASSNOTREG: the COM class of the ProgID is not registered.
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public Helper()
        {
        }

        public cOAPI CreateObjectProgID(string progID)
        {
            throw new COMException("ETABS is not available: the program object '" + progID + "' is not registered on this machine.", ClassNotRegistered);
        }
    }
}
