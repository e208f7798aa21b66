/*
 * Declares the Excel Workbooks members used here: creating a workbook and opening one from a file.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier, Guid("000208DB-0000-0000-C000-000000000046")]
	[DefaultMember("_Default")]
	[ComImport]
	public interface Workbooks : IEnumerable
	{
		/// <summary>
		/// Template is optional; LCIDConversion(1) inserts the locale after this single declared
		/// argument.
		/// </summary>
		[LCIDConversion(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(181)]
		Workbook Add(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Template
		);
		/// <summary>
		/// Only Filename is required and is marshaled as a BSTR; the other fourteen arguments are
		/// optional and fall back to Excel's own defaults when omitted. LCIDConversion(15) appends
		/// the locale after all fifteen declared arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1923)]
		[LCIDConversion(15)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Workbook Open(
			[In, MarshalAs(UnmanagedType.BStr)]
			string Filename
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object UpdateLinks
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object ReadOnly
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Format
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Password
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object WriteResPassword
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object IgnoreReadOnlyRecommended
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Origin
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Delimiter
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Editable,
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Notify
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Converter
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object AddToMru
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Local
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object CorruptLoad
		);
	}
}
