/*
 * Save access modes; xlShared has no explicit value, so it follows xlNoChange and equals 2.
 */
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveAsAccessMode")]
	public enum XlSaveAsAccessMode : int
	{
		xlExclusive = 3,
		xlNoChange = 1,
		xlShared
	}
}
