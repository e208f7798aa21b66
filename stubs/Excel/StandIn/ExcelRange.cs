// Stand-in for the Excel application that the code drives through the interop interfaces: a range of cells of one
// worksheet, whose values are read and written in the .xlsx workbook through ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel.StandIn
{
    /// <summary>
    /// A rectangle of cells. Row and column numbers are 1-based, as in Excel.
    /// </summary>
    internal class ExcelRange : Range, ResizeAccessor
    {
        private enum CountOf
        {
            Cells,
            Rows,
            Columns,
        }

        private readonly IXLWorksheet _ws;
        private readonly CountOf _countOf;

        internal ExcelRange(IXLWorksheet ws, int row, int column, int rowCount, int columnCount)
            : this(ws, row, column, rowCount, columnCount, CountOf.Cells)
        {
        }

        private ExcelRange(IXLWorksheet ws, int row, int column, int rowCount, int columnCount, CountOf countOf)
        {
            if (row < 1 || column < 1 || rowCount < 1 || columnCount < 1)
            {
                throw new COMException("Invalid range");
            }
            _ws = ws;
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
            _countOf = countOf;
        }

        internal int Row { get; private set; }

        internal int Column { get; private set; }

        internal int RowCount { get; private set; }

        internal int ColumnCount { get; private set; }

        /// <summary>True for an argument left out: null or Type.Missing.</summary>
        internal static bool IsMissing(object o)
        {
            return o == null || o is System.Reflection.Missing;
        }

        /// <summary>An address such as "B2", "$B$2" or "A1:C3".</summary>
        internal static ExcelRange Parse(IXLWorksheet ws, string address)
        {
            // Only single cells and "A1:C3" pairs are parsed here; Excel also takes whole columns
            // such as "A:A", whole rows, names and comma-separated areas.
            string[] parts = address.Split(':');
            if (parts.Length < 1 || parts.Length > 2) throw new COMException("Invalid address " + address);
            int r1, c1;
            ParseCell(parts[0], out r1, out c1);
            int r2 = r1, c2 = c1;
            if (parts.Length == 2) ParseCell(parts[1], out r2, out c2);
            return new ExcelRange(ws, Math.Min(r1, r2), Math.Min(c1, c2), Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        private static void ParseCell(string cell, out int row, out int column)
        {
            string s = cell.Replace("$", "").Trim().ToUpperInvariant();
            int i = 0;
            column = 0;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z')
            {
                column = column * 26 + (s[i] - 'A' + 1);
                i++;
            }
            if (column == 0 || i == s.Length || !int.TryParse(s.Substring(i), out row) || row < 1)
            {
                throw new COMException("Invalid address " + cell);
            }
        }

        public Range Columns
        {
            get { return new ExcelRange(_ws, Row, Column, RowCount, ColumnCount, CountOf.Columns); }
        }

        public Range Rows
        {
            get { return new ExcelRange(_ws, Row, Column, RowCount, ColumnCount, CountOf.Rows); }
        }

        /// <summary>The number of cells; of rows for <see cref="Rows"/>, of columns for <see cref="Columns"/>.</summary>
        public int Count
        {
            get
            {
                switch (_countOf)
                {
                    case CountOf.Rows:
                        return RowCount;
                    case CountOf.Columns:
                        return ColumnCount;
                    default:
                        return RowCount * ColumnCount;
                }
            }
        }

        /// <summary>
        /// <c>[row, column]</c>: the cell at that 1-based offset from the top-left cell (a range);
        /// <c>[n]</c>: the n-th cell, row by row. Setting writes the cell's value.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get { return CellAt(RowIndex, ColumnIndex); }
            set { CellAt(RowIndex, ColumnIndex).Value = value; }
        }

        private ExcelRange CellAt(object rowIndex, object columnIndex)
        {
            int r, c;
            if (IsMissing(columnIndex))
            {
                int n = Convert.ToInt32(rowIndex) - 1;
                r = n / ColumnCount;
                c = n % ColumnCount;
            }
            else
            {
                r = Convert.ToInt32(rowIndex) - 1;
                c = Convert.ToInt32(columnIndex) - 1;
            }
            return new ExcelRange(_ws, Row + r, Column + c, 1, 1);
        }

        public ResizeAccessor Resize
        {
            get { return this; }
        }

        Range ResizeAccessor.this[object RowSize, object ColumnSize]
        {
            get { return get_Resize(RowSize, ColumnSize); }
        }

        /// <summary>The range of the given size (left out: the same) from the same top-left cell.</summary>
        public Range get_Resize(object RowSize, object ColumnSize)
        {
            int rows = IsMissing(RowSize) ? RowCount : Convert.ToInt32(RowSize);
            int columns = IsMissing(ColumnSize) ? ColumnCount : Convert.ToInt32(ColumnSize);
            return new ExcelRange(_ws, Row, Column, rows, columns);
        }

        public object Value
        {
            get { return GetValues(); }
            set { SetValues(value); }
        }

        public object get_Value(object RangeValueDataType)
        {
            return GetValues();
        }

        public void set_Value(object RangeValueDataType, object p1)
        {
            SetValues(p1);
        }

        /// <summary>The cells one by one, row by row, each as a range.</summary>
        public IEnumerator GetEnumerator()
        {
            var cells = new List<object>();
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    cells.Add(new ExcelRange(_ws, Row + r, Column + c, 1, 1));
                }
            }
            return cells.GetEnumerator();
        }

        private object GetValues()
        {
            if (RowCount == 1 && ColumnCount == 1)
            {
                return ReadCell(_ws.Cell(Row, Column));
            }
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    values[r + 1, c + 1] = ReadCell(_ws.Cell(Row + r, Column + c));
                }
            }
            return values;
        }

        /// <summary>
        /// A two-dimensional array fills the range from its top-left cell (whatever its bounds); cells of
        /// the range beyond the array are left as they are. Any other value fills every cell.
        /// </summary>
        private void SetValues(object value)
        {
            var array = value as Array;
            // A one-dimensional array counts here as a single value and is written as its text
            // into every cell; Excel writes it across the cells of a row.
            if (array != null && array.Rank == 2)
            {
                // Cells of the range beyond the array keep their values here; Excel fills them
                // with #N/A.
                int rows = Math.Min(RowCount, array.GetLength(0));
                int columns = Math.Min(ColumnCount, array.GetLength(1));
                int r0 = array.GetLowerBound(0), c0 = array.GetLowerBound(1);
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        WriteCell(_ws.Cell(Row + r, Column + c), array.GetValue(r0 + r, c0 + c));
                    }
                }
                return;
            }
            for (int r = 0; r < RowCount; r++)
            {
                for (int c = 0; c < ColumnCount; c++)
                {
                    WriteCell(_ws.Cell(Row + r, Column + c), value);
                }
            }
        }

        /// <summary>Blank: null; numbers: double; text: string; true/false: bool; dates: DateTime.</summary>
        private static object ReadCell(IXLCell cell)
        {
            XLCellValue v = cell.Value;
            switch (v.Type)
            {
                case XLDataType.Blank:
                    return null;
                case XLDataType.Boolean:
                    return v.GetBoolean();
                case XLDataType.Number:
                    return v.GetNumber();
                case XLDataType.Text:
                    return v.GetText();
                case XLDataType.DateTime:
                    return v.GetDateTime();
                case XLDataType.TimeSpan:
                    return v.GetTimeSpan().TotalDays;
                default:
                    // Error cells give their text here; through interop Excel gives an Int32 error
                    // code instead.
                    return v.ToString();
            }
        }

        private static void WriteCell(IXLCell cell, object value)
        {
            if (value == null || value is DBNull || value is System.Reflection.Missing)
            {
                cell.Value = Blank.Value;
            }
            else if (value is string)
            {
                // A string is always stored as text here; Excel parses it as if typed, so "0123"
                // becomes the number 123.
                cell.Value = (string)value;
            }
            else if (value is bool)
            {
                cell.Value = (bool)value;
            }
            else if (value is DateTime)
            {
                cell.Value = (DateTime)value;
            }
            else if (value is TimeSpan)
            {
                cell.Value = (TimeSpan)value;
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                cell.Value = Convert.ToDouble(value);
            }
            else
            {
                cell.Value = value.ToString();
            }
        }
    }
}
