// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program that is not to be had here.
// Only the members ExportHelper calls. Application cannot be created, as on a PC without
// Excel, so the export takes its CSV path; the other types are never reached.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            throw new COMException("Excel is not installed");
        }

        public bool UserControl { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool AlertBeforeOverwriting { get; set; }
        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; private set; }
        public Range Cells { get; private set; }

        public void Quit()
        {
        }
    }

    public interface Workbooks
    {
        Workbook Add(object template);
        void Close();
    }

    public interface Workbook
    {
        Sheets Worksheets { get; }
        void Save();
        void SaveCopyAs(object filename);
    }

    public interface Sheets
    {
        object this[object index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; set; }
    }

    public interface Range
    {
        object this[object rowIndex, object columnIndex] { get; set; }
    }
}
