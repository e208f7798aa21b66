// Stand-in for the Excel interop interfaces that the first commit's partial copy (src/Microsoft/Office/Interop/Excel) lacks:
// Application, Workbook, Worksheet, and Range.Value / Range.Resize / Worksheet.Range as the code calls them.
// There is no COM here: Application names the stand-in application (StandIn/ExcelApplication.cs) as its CoClass,
// so `new Excel.Application()` makes it. The GUIDs are the stand-in's own; nothing looks them up.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel application: its open workbooks, and the switches for its window and its prompts.
    /// </summary>
    [ComImport]
    [Guid("6AE7FFF0-72DC-4E11-9D73-B51D4990B1D3")]
    [CoClass(typeof(StandIn.ExcelApplication))]
    public interface Application
    {
        Workbooks Workbooks { get; }

        bool Visible { get; set; }

        /// <summary>False: no prompt, e.g. SaveAs overwrites an existing file.</summary>
        bool DisplayAlerts { get; set; }

        /// <summary>Closes every open workbook without saving.</summary>
        void Quit();
    }

    /// <summary>
    /// A workbook (see <see cref="_Workbook"/>).
    /// </summary>
    [ComImport]
    [Guid("80616344-E21F-41F6-AFE6-46B7F142D7ED")]
    public interface Workbook : _Workbook
    {
    }

    /// <summary>
    /// A worksheet (see <see cref="_Worksheet"/>), with the <c>Range[...]</c> property.
    /// </summary>
    [ComImport]
    [Guid("683E89BE-FA1E-4509-90E7-5532A2E85147")]
    public interface Worksheet : _Worksheet
    {
        /// <summary>
        /// <c>Range["A1"]</c>, <c>Range["A1:C3"]</c>, <c>Range["A1", Type.Missing]</c> or
        /// <c>Range[Cells[1, 1], Cells[2, 3]]</c>.
        /// </summary>
        RangeAccessor Range { get; }
    }

    /// <summary>
    /// The values of a range, and its resized copies.
    /// </summary>
    public partial interface Range
    {
        /// <summary>
        /// One cell: its value (double, string, bool, DateTime, or null when blank). Several cells: a
        /// two-dimensional array with 1-based bounds. Setting an array fills the range from its top-left
        /// cell; setting a single value fills every cell.
        /// </summary>
        object Value { get; set; }

        /// <summary><c>Resize[rows, columns]</c>: the range of that size from the same top-left cell.</summary>
        ResizeAccessor Resize { get; }
    }

    /// <summary>
    /// The parameterized property <c>Worksheet.Range[Cell1, Cell2]</c>.
    /// </summary>
    public interface RangeAccessor
    {
        Range this[object Cell1, object Cell2 = null] { get; }
    }

    /// <summary>
    /// The parameterized property <c>Range.Resize[RowSize, ColumnSize]</c>.
    /// </summary>
    public interface ResizeAccessor
    {
        Range this[object RowSize, object ColumnSize = null] { get; }
    }
}
