/*
 * Declares the Excel Sheets collection members used here: adding a sheet, counting sheets and
 * fetching one by index.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier, Guid("000208D7-0000-0000-C000-000000000046")]
	[ComImport]
	public interface Sheets : IEnumerable
	{
		/// <summary>
		/// Returns dynamic because the new sheet comes back as IDispatch; LCIDConversion(4) passes
		/// the locale as an extra argument after the four declared ones.
		/// </summary>
		[LCIDConversion(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		[DispId(181)]
		dynamic Add(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Before
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object After
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Count
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Type
		);
		[DispId(118)]
		int Count
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(118)]
			get;
		}
		/// <summary>
		/// Index may be a sheet name or a number, and Excel counts from 1.
		/// </summary>
		[IndexerName("_Default")]
		[DispId(0)]
		dynamic this[

			[In, MarshalAs(UnmanagedType.Struct)]
			object Index

		]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(0)]
			get;
		}
	}
}
