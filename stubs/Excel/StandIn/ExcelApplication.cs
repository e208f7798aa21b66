// Stand-in for the Excel application that the code drives through the interop interfaces: a plain in-process
// application whose workbooks are real .xlsx files, read and written through ClosedXML. No COM, no window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel.StandIn
{
    /// <summary>
    /// The application made by <c>new Excel.Application()</c>: holds the open workbooks.
    /// </summary>
    public class ExcelApplication : Application
    {
        private readonly ExcelWorkbooks _workbooks;

        public ExcelApplication()
        {
            _workbooks = new ExcelWorkbooks(this);
            DisplayAlerts = true;
        }

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        /// <summary>Kept only; the stand-in has no window.</summary>
        public bool Visible { get; set; }

        /// <summary>Kept only; the stand-in never prompts (SaveAs always overwrites).</summary>
        public bool DisplayAlerts { get; set; }

        public void Quit()
        {
            _workbooks.CloseAll();
        }
    }

    /// <summary>
    /// The open workbooks of one application.
    /// </summary>
    internal class ExcelWorkbooks : Workbooks
    {
        private readonly ExcelApplication _application;
        private readonly List<ExcelWorkbook> _books = new List<ExcelWorkbook>();

        internal ExcelWorkbooks(ExcelApplication application)
        {
            _application = application;
        }

        /// <summary>A new workbook with one blank sheet "Sheet1" (the template is not used).</summary>
        public Workbook Add(object Template)
        {
            var xl = new XLWorkbook();
            xl.Worksheets.Add("Sheet1");
            var book = new ExcelWorkbook(this, xl, null);
            _books.Add(book);
            return book;
        }

        /// <summary>Reads the .xlsx file into memory (the file is not kept open); the other arguments are not used.</summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            string path = Path.GetFullPath(Filename);
            if (!File.Exists(path))
            {
                throw new COMException("File not found: " + path);
            }
            XLWorkbook xl;
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            {
                xl = new XLWorkbook(stream);
            }
            var book = new ExcelWorkbook(this, xl, path);
            _books.Add(book);
            return book;
        }

        public IEnumerator GetEnumerator()
        {
            return _books.ToArray().GetEnumerator();
        }

        internal void Remove(ExcelWorkbook book)
        {
            _books.Remove(book);
        }

        internal void CloseAll()
        {
            foreach (var book in _books.ToArray())
            {
                book.Close(false, Type.Missing, Type.Missing);
            }
        }
    }

    /// <summary>
    /// One workbook, held in memory until SaveAs writes it.
    /// </summary>
    internal class ExcelWorkbook : Workbook
    {
        private readonly ExcelWorkbooks _owner;
        private readonly ExcelSheets _sheets;
        private XLWorkbook _xl;
        private string _path;

        internal ExcelWorkbook(ExcelWorkbooks owner, XLWorkbook xl, string path)
        {
            _owner = owner;
            _xl = xl;
            _path = path;
            _sheets = new ExcelSheets(this);
        }

        internal XLWorkbook Xl
        {
            get
            {
                if (_xl == null) throw new COMException("The workbook is closed.");
                return _xl;
            }
        }

        public Sheets Sheets
        {
            get { return _sheets; }
        }

        /// <summary>Saves first if SaveChanges is true (to Filename, or where it was opened or saved), then closes.</summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (_xl == null) return;
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                string target = Filename as string ?? _path;
                if (target != null) Save(target);
            }
            _xl.Dispose();
            _xl = null;
            _owner.Remove(this);
        }

        /// <summary>Writes the workbook as .xlsx to Filename, replacing any file there; the other arguments are not used.</summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string target = Filename as string;
            if (string.IsNullOrEmpty(target))
            {
                throw new COMException("SaveAs needs a file name.");
            }
            Save(target);
        }

        private void Save(string target)
        {
            string path = Path.GetFullPath(target);
            using (var stream = new MemoryStream())
            {
                Xl.SaveAs(stream);
                File.WriteAllBytes(path, stream.ToArray());
            }
            _path = path;
        }
    }

    /// <summary>
    /// The sheets of a workbook, in tab order, 1-based.
    /// </summary>
    internal class ExcelSheets : Sheets
    {
        private readonly ExcelWorkbook _book;
        private IXLWorksheet _active;

        internal ExcelSheets(ExcelWorkbook book)
        {
            _book = book;
        }

        /// <summary>
        /// A new blank sheet named "SheetN". As Excel does by default, it goes before the active sheet
        /// (or before Before / after After) and becomes the active sheet.
        /// </summary>
        public dynamic Add(object Before, object After, object Count, object Type)
        {
            XLWorkbook xl = _book.Xl;
            int position;
            var before = Before as ExcelWorksheet;
            var after = After as ExcelWorksheet;
            if (before != null)
            {
                position = before.Xl.Position;
            }
            else if (after != null)
            {
                position = after.Xl.Position + 1;
            }
            else
            {
                position = Active(xl) != null ? Active(xl).Position : 1;
            }

            int n = xl.Worksheets.Count + 1;
            while (xl.Worksheets.Contains("Sheet" + n)) n++;
            IXLWorksheet ws = xl.Worksheets.Add("Sheet" + n, position);
            _active = ws;
            return new ExcelWorksheet(ws);
        }

        public int Count
        {
            get { return _book.Xl.Worksheets.Count; }
        }

        /// <summary>A 1-based position or a sheet name; an unknown one fails, as in Excel.</summary>
        public dynamic this[object Index]
        {
            get
            {
                XLWorkbook xl = _book.Xl;
                string name = Index as string;
                if (name != null)
                {
                    IXLWorksheet found;
                    if (!xl.Worksheets.TryGetWorksheet(name, out found))
                    {
                        throw new COMException("No sheet named " + name);
                    }
                    return new ExcelWorksheet(found);
                }
                int position = Convert.ToInt32(Index);
                if (position < 1 || position > xl.Worksheets.Count)
                {
                    throw new COMException("No sheet at " + position);
                }
                return new ExcelWorksheet(xl.Worksheet(position));
            }
        }

        public IEnumerator GetEnumerator()
        {
            var list = new List<object>();
            foreach (IXLWorksheet ws in _book.Xl.Worksheets)
            {
                list.Add(new ExcelWorksheet(ws));
            }
            return list.GetEnumerator();
        }

        private IXLWorksheet Active(XLWorkbook xl)
        {
            if (_active != null && xl.Worksheets.Contains(_active.Name)) return _active;
            foreach (IXLWorksheet ws in xl.Worksheets)
            {
                if (ws.TabActive) return ws;
            }
            return xl.Worksheets.Count > 0 ? xl.Worksheet(1) : null;
        }
    }

    /// <summary>
    /// One worksheet.
    /// </summary>
    internal class ExcelWorksheet : Worksheet, RangeAccessor
    {
        private readonly IXLWorksheet _ws;

        internal ExcelWorksheet(IXLWorksheet ws)
        {
            _ws = ws;
        }

        internal IXLWorksheet Xl
        {
            get { return _ws; }
        }

        public string Name
        {
            get { return _ws.Name; }
            set { _ws.Name = value; }
        }

        public XlSheetVisibility Visible
        {
            get
            {
                switch (_ws.Visibility)
                {
                    case XLWorksheetVisibility.Hidden:
                        return XlSheetVisibility.xlSheetHidden;
                    case XLWorksheetVisibility.VeryHidden:
                        return XlSheetVisibility.xlSheetVeryHidden;
                    default:
                        return XlSheetVisibility.xlSheetVisible;
                }
            }
            set
            {
                switch (value)
                {
                    case XlSheetVisibility.xlSheetHidden:
                        _ws.Visibility = XLWorksheetVisibility.Hidden;
                        break;
                    case XlSheetVisibility.xlSheetVeryHidden:
                        _ws.Visibility = XLWorksheetVisibility.VeryHidden;
                        break;
                    default:
                        _ws.Visibility = XLWorksheetVisibility.Visible;
                        break;
                }
            }
        }

        /// <summary>Every cell of the sheet; <c>Cells[row, column]</c> is one cell.</summary>
        public Range Cells
        {
            get { return new ExcelRange(_ws, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber); }
        }

        public RangeAccessor Range
        {
            get { return this; }
        }

        /// <summary>The cells from the first to the last used row and column; A1 on a blank sheet.</summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = _ws.RangeUsed();
                if (used == null) return new ExcelRange(_ws, 1, 1, 1, 1);
                return new ExcelRange(_ws,
                    used.RangeAddress.FirstAddress.RowNumber, used.RangeAddress.FirstAddress.ColumnNumber,
                    used.RowCount(), used.ColumnCount());
            }
        }

        Range _Worksheet.this[object Cell1, object Cell2]
        {
            get { return GetRange(Cell1, Cell2); }
        }

        Range RangeAccessor.this[object Cell1, object Cell2]
        {
            get { return GetRange(Cell1, Cell2); }
        }

        /// <summary>
        /// Cell1 alone: an address ("B2", "A1:C3") or a range. With Cell2: the smallest range holding both.
        /// </summary>
        private Range GetRange(object cell1, object cell2)
        {
            ExcelRange first = ToRange(cell1);
            if (ExcelRange.IsMissing(cell2)) return first;
            ExcelRange second = ToRange(cell2);
            int top = Math.Min(first.Row, second.Row);
            int left = Math.Min(first.Column, second.Column);
            int bottom = Math.Max(first.Row + first.RowCount, second.Row + second.RowCount) - 1;
            int right = Math.Max(first.Column + first.ColumnCount, second.Column + second.ColumnCount) - 1;
            return new ExcelRange(_ws, top, left, bottom - top + 1, right - left + 1);
        }

        private ExcelRange ToRange(object cell)
        {
            var range = cell as ExcelRange;
            if (range != null) return range;
            string address = cell as string;
            if (address == null) throw new COMException("A range needs an address or a range.");
            return ExcelRange.Parse(_ws, address);
        }
    }
}
