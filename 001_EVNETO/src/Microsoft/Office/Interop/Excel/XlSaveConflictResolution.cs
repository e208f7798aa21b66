/*
 * Save conflict choices; xlOtherSessionChanges follows the explicit 2 above it, so it equals 3.
 */
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveConflictResolution")]
	public enum XlSaveConflictResolution : int
	{
		xlLocalSessionChanges = 2,
		xlOtherSessionChanges,
		xlUserResolution = 1
	}
}
