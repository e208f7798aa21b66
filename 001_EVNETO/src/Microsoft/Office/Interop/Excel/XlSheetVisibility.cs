/*
 * Sheet visibility values; xlSheetHidden follows -1 and so equals 0, between visible and very
 * hidden at 2.
 */
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSheetVisibility")]
	public enum XlSheetVisibility : int
	{
		xlSheetVisible = -1,
		xlSheetHidden,
		xlSheetVeryHidden = 2
	}
}
