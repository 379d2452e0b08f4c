// Stand-in for Autodesk.AutoCAD.Interop (AutoCAD COM type library): the application and
// document objects. AutoCAD is not installed here, so creating the application fails as COM
// activation fails for a class that is not registered.
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Interop.Common;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        // REGDB_E_CLASSNOTREG: the COM class is not registered.
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public AcadApplication()
        {
            throw new COMException("AutoCAD is not available: the AutoCAD.Application class is not registered on this machine.", ClassNotRegistered);
        }

        public AcadDocument ActiveDocument { get; } = new AcadDocument();
    }

    public class AcadDocument
    {
        public AcadModelSpace ModelSpace { get; } = new AcadModelSpace();
        public AcadLayers Layers { get; } = new AcadLayers();
    }
}
