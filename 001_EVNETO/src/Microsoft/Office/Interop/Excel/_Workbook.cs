/*
 * Declares the Excel workbook members used here: closing it, reaching its sheets, and saving it
 * under a new name or format.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier, Guid("000208DA-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _Workbook

	{
		/// <summary>
		/// All three arguments are optional; LCIDConversion(3) puts the locale after them.
		/// </summary>
		[LCIDConversion(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(277)]
		void Close(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object SaveChanges
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Filename
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object RouteWorkbook
		);
		/// <summary>
		/// Returns the Sheets collection declared in Sheets.cs, from which individual worksheets
		/// are taken by index.
		/// </summary>
		[DispId(485)]
		Sheets Sheets
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(485)]
			get;
		}
		/// <summary>
		/// AccessMode is the one typed argument: it is passed as an XlSaveAsAccessMode and is
		/// xlNoChange (1) when omitted, while the other eleven are optional variants.
		/// LCIDConversion(12) places the locale after all twelve.
		/// </summary>
		[LCIDConversion(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1925)]
		void SaveAs(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Filename
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object FileFormat
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Password
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object WriteResPassword
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object ReadOnlyRecommended
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object CreateBackup
			, [In, Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)]
			XlSaveAsAccessMode AccessMode
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object ConflictResolution
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object AddToMru
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object TextCodepage
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object TextVisualLayout
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Local
		);
	}
}
