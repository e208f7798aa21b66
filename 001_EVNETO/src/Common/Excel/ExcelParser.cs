/*
 * Reads the visible worksheets of one workbook file into a single DataTable of strings, and lists
 * the names of visible sheets, by starting a hidden Excel instance through COM on each call. The
 * path is fixed at construction. CreateTable and GetSheetNames each open the file read-only and
 * walk the sheets from index 1. They then close the workbook, quit Excel and release their COM
 * references in nested finally blocks. Both share _table: CreateTable resets and refills it with
 * row 1 as headers, while GetSheetNames only empties its rows. Errors are logged at debug level
 * and swallowed, so callers see only the returned flag or list.
 */
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EVNETO.Common.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal class ExcelParser : IDisposable
    {
        /// <summary>
        /// The same DataTable instance is kept across calls, so a caller holding it sees each later
        /// reset and refill.
        /// </summary>
        public DataTable Table => _table;
        /// <summary>
        /// Filled only by GetSheetNames; CreateTable neither reads nor writes it.
        /// </summary>
        public List<string> SheetNames => _sheetNames;

        /// <summary>
        /// Stays empty with the parameterless constructor, and File.Exists of an empty path is
        /// false, so both readers then return at their first check.
        /// </summary>
        private string _path = string.Empty;
        private DataTable _table = new DataTable();
        private List<string> _sheetNames = new List<string>();
        private bool _disposed;

        public ExcelParser()
        {
        }

        public ExcelParser(string excelPath)
        {
            _path = excelPath;
        }

        public void Dispose()
        {
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("Dispose[{0}]", _path);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets _disposed, and repeated calls return early; no table or COM state is touched
        /// here, since each reader releases its Excel objects before it returns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        /// <summary>
        /// Returns true once at least one visible sheet has been read without error, and false for
        /// a missing file, an absent or hidden selected sheet, or when every sheet fails. With a
        /// name, only that sheet is read. With the default empty string, all visible sheets are
        /// appended into the one table, their columns merged by header text.
        /// </summary>
        public bool CreateTable(string selectedSheetName = "")
        {
            // Returning here leaves _table holding the rows and columns of the previous call.
            if (!File.Exists(_path))
                return false;

            bool flag = false;
            // Reset removes the rows and the columns, so nothing of an earlier call is left and
            // the columns are those of the sheets read now.
            if (_table != null)
                _table.Reset();

            Excel.Application excel = null;
            try
            {
                excel = new Excel.Application();
                // With alerts off, no dialog can wait for input in the hidden instance while it is
                // driven from code.
                excel.DisplayAlerts = false;
                excel.Visible = false;
                // Kept in a variable so the finally below can release it; the book, sheets and
                // range objects are held the same way.
                Excel.Workbooks books = excel.Workbooks;
                try
                {
                    try
                    {
                        // Opened read-only, and the finally closes it with false, so no change is
                        // written to the file.
                        Excel.Workbook book = books.Open(_path, ReadOnly: true);
                        try
                        {
                            try
                            {
                                Excel.Sheets sheets = book.Sheets;
                                try
                                {
                                    try
                                    {
                                        int nCount = sheets.Count;
                                        var usedSheets = new List<Excel.Worksheet>();//用于消除残留进程

                                        // Excel sheet indexes run from 1 to Count inclusive.
                                        for (int i = 1; i <= nCount; i++)
                                        {
                                            Excel.Worksheet sheet = null;
                                            try
                                            {
                                                sheet = sheets[i];
                                                // The selected name is compared with != on strings,
                                                // so the match is ordinal and case-sensitive.
                                                if (!string.IsNullOrEmpty(selectedSheetName) && sheet.Name != selectedSheetName)
                                                    continue;

                                                // Hidden and very hidden sheets are skipped even
                                                // when selected, so selecting a hidden sheet returns
                                                // false.
                                                if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                                                {
                                                    Excel.Range range = null;
                                                    try
                                                    {
                                                        // The width comes from UsedRange, the block of used
                                                        // cells, and is reused for both the header and the
                                                        // data range.
                                                        int colums = sheet.UsedRange.Columns.Count;
                                                        // At least 2, so the data range below starts at row
                                                        // 2. A sheet with only a header row of 3 columns
                                                        // reads A2:C2 as three empty cells and adds one row
                                                        // of empty strings.
                                                        int rows = (sheet.UsedRange.Rows.Count < 2 ? 2 : sheet.UsedRange.Rows.Count);
                                                        range = sheet.Range[sheet.Cells[1, 1], sheet.Cells[1, colums]];
                                                        // Range.Value on a multi-cell range returns a
                                                        // 1-based two-dimensional array, on a single cell the
                                                        // value itself; Cast flattens it row by row, so the
                                                        // headers come out left to right.
                                                        var headerDT = (range.Value as Array ?? new object[] { range.Value }).Cast<object>().ToList();
                                                        // Counts blank headers; it restarts at 1 for each
                                                        // sheet.
                                                        var num = 1;
                                                        // The table column of each sheet column, left to right.
                                                        var columnNames = new List<string>();
                                                        // A column is added to _table only when its name is
                                                        // missing, so a later sheet with the same headers
                                                        // fills the existing columns. New headers widen the
                                                        // table, and rows of earlier sheets hold DBNull in
                                                        // those columns.
                                                        foreach (var header in headerDT)
                                                        {
                                                            // Blank headers become NULL1, NULL2 and so on, in
                                                            // order of appearance, so every column still gets a
                                                            // name; a later sheet shares them like other headers.
                                                            if (header == null || string.IsNullOrEmpty(header.ToString()))
                                                            {
                                                                var nullName = string.Concat("NULL", num.ToString());
                                                                if (!_table.Columns.Contains(nullName))
                                                                    _table.Columns.Add(nullName);
                                                                columnNames.Add(nullName);
                                                                num++;
                                                            }
                                                            else
                                                            {
                                                                if (!_table.Columns.Contains(header.ToString()))
                                                                    _table.Columns.Add(header.ToString());
                                                                columnNames.Add(header.ToString());
                                                            }
                                                        }
                                                        // Rows 2 through rows across the used columns. With
                                                        // one column and rows equal to 2 this is a single
                                                        // cell, so Value is not an array and is wrapped like
                                                        // the header.
                                                        range = sheet.Range[sheet.Cells[2, 1], sheet.Cells[rows, colums]];
                                                        var dataArray = range.Value as Array ?? new object[] { range.Value };

                                                        var tempDatas = new List<object>();
                                                        // A two-dimensional array is enumerated row-major,
                                                        // so cells arrive left to right, then top to bottom.
                                                        // A row is emitted each time the buffer reaches the
                                                        // sheet width. With 3 columns and 6 cells, this
                                                        // gives two rows.
                                                        foreach (object item in dataArray)
                                                        {
                                                            // Null cells become empty strings and other values
                                                            // their ToString text, so every value written to the
                                                            // table is a string.
                                                            var temp = item != null ? item.ToString() : "";
                                                            tempDatas.Add(temp);
                                                            // Each cell goes to the table column of its header, so
                                                            // merged sheets keep their values in place; of
                                                            // duplicate headers the rightmost cell is kept.
                                                            if (tempDatas.Count >= colums)
                                                            {
                                                                var row = _table.NewRow();
                                                                // columnNames has one entry per header cell, which
                                                                // matches colums, so each index c finds the table
                                                                // column of sheet column c+1.
                                                                for (int c = 0; c < colums; c++)
                                                                    row[columnNames[c]] = tempDatas[c];
                                                                _table.Rows.Add(row);
                                                                // A fresh buffer starts the next row; cells left
                                                                // over after the last full row are not added.
                                                                tempDatas = new List<dynamic>();
                                                            }
                                                        }
                                                        // The sheet reference is kept and released after the
                                                        // loop rather than here.
                                                        usedSheets.Add(sheet);
                                                        // Set only after all rows of the sheet are added; if
                                                        // an exception is thrown above, this sheet leaves
                                                        // flag unchanged, though rows added before the
                                                        // exception stay in the table.
                                                        flag = true;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                                                    }
                                                    finally
                                                    {
                                                        if (Marshal.IsComObject(range)) Marshal.ReleaseComObject(range);
                                                    }
                                                }
                                                else
                                                {
                                                    // Hidden sheets are released at once, since they are
                                                    // never put into usedSheets.
                                                    if (Marshal.IsComObject(sheet)) Marshal.ReleaseComObject(sheet);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failing sheet is logged and the loop goes on
                                                // with the next index.
                                                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                                            }
                                        }
                                        //手动消除进程
                                        usedSheets.ForEach(s => { if (Marshal.IsComObject(s)) Marshal.ReleaseComObject(s); });
                                    }
                                    catch (Exception ex)
                                    {
                                        IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                                    }
                                }
                                finally
                                {
                                    if (Marshal.IsComObject(sheets)) Marshal.ReleaseComObject(sheets);
                                }
                            }
                            catch (Exception ex)
                            {
                                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                            }
                        }
                        finally
                        {
                            // The workbook is closed without saving before its reference is
                            // released, because Close needs the live object.
                            if (book != null)
                            {
                                book.Close(false);
                            }

                            if (Marshal.IsComObject(book)) Marshal.ReleaseComObject(book);
                            book = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(books)) Marshal.ReleaseComObject(books);
                    books = null;
                }
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
            }
            finally
            {
                if (excel != null)
                {
                    // Quit ends the hidden Excel instance started above; the release that follows
                    // lets the runtime drop its wrapper.
                    excel.Quit();
                }

                if (Marshal.IsComObject(excel)) Marshal.ReleaseComObject(excel);
                excel = null;
            }

            // Also false when every exception was swallowed on the way, since only a fully read
            // sheet sets flag.
            return flag;
        }

        /// <summary>
        /// Returns null only when the file is missing; otherwise it returns the SheetNames list
        /// itself, which gains no entry when opening or reading fails.
        /// </summary>
        public List<string> GetSheetNames()
        {
            if (!File.Exists(_path))
                return null;

            // Clear drops rows but keeps columns, unlike the Reset in CreateTable, so the headers
            // of the last read stay in the table.
            if (_table != null)
                _table.Clear();

            Excel.Application excel = null;
            try
            {
                excel = new Excel.Application();
                excel.DisplayAlerts = false;
                excel.Visible = false;
                Excel.Workbooks books = excel.Workbooks;
                try
                {
                    try
                    {
                        Excel.Workbook book = books.Open(_path, ReadOnly: true);
                        try
                        {
                            try
                            {
                                Excel.Sheets sheets = book.Sheets;
                                try
                                {
                                    try
                                    {
                                        int nCount = sheets.Count;
                                        for (int i = 1; i <= nCount; i++)
                                        {
                                            Excel.Worksheet sheet = null;
                                            try
                                            {
                                                sheet = sheets[i];
                                                // Uses the same visibility test as CreateTable, so
                                                // the names listed are those of the sheets it would
                                                // read.
                                                if (sheet.Visible == Excel.XlSheetVisibility.xlSheetVisible)
                                                {
                                                    // Appended to the list behind SheetNames, which is
                                                    // not emptied here, so a second call on the same
                                                    // parser lists each name again after the first ones.
                                                    _sheetNames.Add(sheet.Name);
                                                }
                                                else
                                                {
                                                    if (Marshal.IsComObject(sheet)) Marshal.ReleaseComObject(sheet);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                                    }
                                }
                                finally
                                {
                                    if (Marshal.IsComObject(sheets)) Marshal.ReleaseComObject(sheets);
                                }
                            }
                            catch (Exception ex)
                            {
                                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                            }
                        }
                        finally
                        {
                            if (book != null)
                            {
                                book.Close(false);
                            }

                            if (Marshal.IsComObject(book)) Marshal.ReleaseComObject(book);
                            book = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(books)) Marshal.ReleaseComObject(books);
                    books = null;
                }
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Debug(ex);
            }
            finally
            {
                if (excel != null)
                {
                    excel.Quit();
                }

                if (Marshal.IsComObject(excel)) Marshal.ReleaseComObject(excel);
                excel = null;
            }
            return SheetNames;
        }

        /// <summary>
        /// Renames each column in place through AttributeKey.FormatColumnsName. The DataColumn
        /// objects stay, so row values keep their columns. Call it after CreateTable, whose Reset
        /// drops the renamed columns. If two columns format to the same name, setting ColumnName
        /// throws DuplicateNameException and the renaming stops partway.
        /// </summary>
        public void TranslateTableColumnName()
        {
            foreach (DataColumn col in _table.Columns)
            {
                col.ColumnName = AttributeKey.FormatColumnsName(col.ColumnName);
            }
        }
    }
}
