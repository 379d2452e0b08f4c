// Stand-in for Microsoft.Office.Interop.Excel (Excel COM type library): the objects the
// spectrum import uses. Excel is not installed here, so creating the application fails as COM
// activation fails for a class that is not registered, and the import reports that Excel is not
// available.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        // REGDB_E_CLASSNOTREG: the COM class is not registered.
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("Excel not available (the Excel.Application class is not registered on this machine)", ClassNotRegistered);
        }

        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        internal Workbooks()
        {
        }

        // Opening a workbook needs Excel itself.
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly)
        {
            throw new COMException("Excel not available: '" + Filename + "' cannot be opened.", unchecked((int)0x80040154));
        }
    }

    public class Workbook
    {
        internal Workbook()
        {
        }

        public Sheets Worksheets { get; } = new Sheets();

        public void Close(object SaveChanges)
        {
        }
    }

    public class Sheets
    {
        private readonly System.Collections.Generic.List<Worksheet> _sheets = new System.Collections.Generic.List<Worksheet>();

        internal Sheets()
        {
        }

        // Sheets are numbered from 1.
        public object this[object Index]
        {
            get { return _sheets[System.Convert.ToInt32(Index) - 1]; }
        }
    }

    public class Worksheet
    {
        internal Worksheet()
        {
        }

        public Range UsedRange { get; internal set; }
    }

    public class Range
    {
        internal Range()
        {
        }

        public object Value2 { get; internal set; }
    }
}
