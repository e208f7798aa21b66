/*
 * Extension helpers over the Excel interop object model, with each COM object held in a
 * ComWrapper. Each helper wraps the intermediate collection or range it needs in a using block, so
 * that wrapper is disposed before it returns, and returns a new wrapper for the result, which the
 * caller must dispose. A typical flow opens or creates a workbook, gets or creates a sheet, writes
 * ranges, then saves with SaveAsWithoutDialogs.
 */
#nullable disable

using System;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Common.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public static class ExcelUtility
    {
        public static ComWrapper<Excel.Workbook> OpenDocument(this Excel.Application app, string path)
        {
            using (var oWbs = new ComWrapper<Excel.Workbooks>(app.Workbooks))
            {
                return new ComWrapper<Excel.Workbook>(oWbs.ComObject.Open(path));
            }
        }

        public static ComWrapper<Excel.Workbook> CreateDocument(this Excel.Application app)
        {
            using (var oWbs = new ComWrapper<Excel.Workbooks>(app.Workbooks))
            {
                return new ComWrapper<Excel.Workbook>(oWbs.ComObject.Add());
            }
        }

        /// <summary>
        /// A name that is not in the workbook makes the Sheets indexer throw.
        /// </summary>
        public static ComWrapper<Excel.Worksheet> GetSheet(this ComWrapper<Excel.Workbook> book, string name)
        {
            using (var shts = new ComWrapper<Excel.Sheets>(book.ComObject.Sheets))
            {
                return new ComWrapper<Excel.Worksheet>(shts.ComObject[name]);
            }
        }

        /// <summary>
        /// The sheet is added first and named afterwards, so a name already used in the workbook
        /// makes the Name assignment throw after the sheet exists.
        /// </summary>
        public static ComWrapper<Excel.Worksheet> CreateSheet(this ComWrapper<Excel.Workbook> book, string name)
        {
            using (var shts = new ComWrapper<Excel.Sheets>(book.ComObject.Sheets))
            {
                var sheet = shts.ComObject.Add();
                ComWrapper<Excel.Worksheet> oSheet = new ComWrapper<Excel.Worksheet>(sheet);
                oSheet.ComObject.Name = name;
                return oSheet;
            }
        }

        /// <summary>
        /// Resizes only when both sizes are positive and at least one exceeds 1; otherwise, zero
        /// and negative sizes included, the range for cellRefName is returned as is. For "B2", row
        /// 3 and col 2 the result covers B2:C4, and the unresized wrapper is disposed first.
        /// </summary>
        public static ComWrapper<Excel.Range> GetRange(this ComWrapper<Excel.Worksheet> sheet, string cellRefName, int row = 1, int col = 1)
        {

            var oRng = new ComWrapper<Excel.Range>(sheet.ComObject.Range[cellRefName]);
            if( row > 0 && col > 0)
            {
                if (row > 1 || col > 1)
                {
                    var len = new ComWrapper<Excel.Range>(oRng.ComObject.Resize[row, col]);
                    oRng.Dispose();
                    return len;
                }
            }

            return oRng;
        }

        public static void SetValue(this ComWrapper<Excel.Worksheet> sheet, string cellRefName, object value)
        {
            using (var oRng = new ComWrapper<Excel.Range>(sheet.ComObject.Range[cellRefName]))
            {
                oRng.ComObject.set_Value(Type.Missing, value);
            }
        }


        /// <summary>
        /// The target block is the start cell resized to the array's dimensions, so a 2 by 3 array
        /// written at "A1" fills A1:C2.
        /// </summary>
        public static void SetValues(this ComWrapper<Excel.Worksheet> sheet, string startCell, object[,] values)
        {
            using (var start = new ComWrapper<Excel.Range>(sheet.ComObject.Range[startCell]))
            {
                using (var end = new ComWrapper<Excel.Range>(start.ComObject.Resize[values.GetLength(0), values.GetLength(1)]))
                {
                    end.ComObject.set_Value(Type.Missing, values);
                }
            }
        }


        /// <summary>
        /// The counts are those of UsedRange, which match the last used row and column only when
        /// the used range starts at A1.
        /// </summary>
        public static Tuple<int, int> GetMaxRowAndCol(this ComWrapper<Excel.Worksheet> sheet)
        {
            Tuple<int, int> result = new Tuple<int, int>(0,0);
            using( var oUsed = new ComWrapper<Excel.Range>(sheet.ComObject.UsedRange ))
            {
                using(var oRows = new ComWrapper<Excel.Range>(oUsed.ComObject.Rows))
                using(var oCols = new ComWrapper<Excel.Range>(oUsed.ComObject.Columns))
                {
                    result = new Tuple<int, int>(oRows.ComObject.Count, oCols.ComObject.Count);

                }
            }

            return result;
        }

        /// <summary>
        /// Starts its own Excel application, opens the file, reads the named sheet's used-range
        /// size, and disposes the sheet, workbook and application wrappers as the using blocks
        /// close.
        /// </summary>
        public static Tuple<int, int> GetMaxRowAndCol(string excelFilePath, string sheetName)
        {
            using (var app = new ComWrapper<Excel.Application>(new Excel.Application()))
            {
                using (var oBook = new ComWrapper<Excel.Workbook>(OpenDocument(app.ComObject, excelFilePath).ComObject))
                {
                    using( var oSheet = new ComWrapper<Excel.Worksheet>( GetSheet(oBook,sheetName).ComObject))
                    {
                        return GetMaxRowAndCol(oSheet);
                    }
                }
            }

         
        }

        /// <summary>
        /// DisplayAlerts is turned off so SaveAs does not stop on a prompt, and conflicts keep this
        /// session's changes; DisplayAlerts is still false on the application after the call.
        /// </summary>
        public static void SaveAsWithoutDialogs(this ComWrapper<Excel.Application> app, ComWrapper<Excel.Workbook> wb, string destPath)
        {
            app.ComObject.DisplayAlerts = false;
            wb.ComObject.SaveAs(destPath,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Excel.XlSaveAsAccessMode.xlNoChange,
                Type.Missing,
                Type.Missing,
                Excel.XlSaveConflictResolution.xlLocalSessionChanges,
                Type.Missing,
                Type.Missing
                );
        }
    }
}
