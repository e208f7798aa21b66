/*
 * Holds one COM object and, on Dispose, closes it without saving if it is an Excel workbook or
 * quits it if it is an Excel application, then releases it.
 */
namespace EVNETO.Common.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class ComWrapper<T> : System.IDisposable
    {
        public ComWrapper(T t)
        {
            ComObject = t;
        }

        public void Dispose()
        {
            if (ComObject is Excel.Workbook)
            {
                Excel.Workbook book = ComObject as Excel.Workbook;
                book.Close(false);
            }
            else if (ComObject is Excel.Application)
            {
                Excel.Application app = ComObject as Excel.Application;
                app.Quit();
            }

            // FinalReleaseComObject drops every runtime wrapper reference at once; non-COM values
            // are left alone.
            if (System.Runtime.InteropServices.Marshal.IsComObject(ComObject)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(ComObject);
        }

        public T ComObject { get; set; }
    }
}
