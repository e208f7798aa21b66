/*
 * Declares the Excel worksheet members used here: name, visibility, all cells, a range lookup and
 * the used range.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel

{
	[TypeIdentifier, Guid("000208D8-0000-0000-C000-000000000046")]
	[ComImport]
	public interface _Worksheet

	{
		[DispId(110)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(110)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(110)]
			set;
		}
		/// <summary>
		/// Visible takes an XlSheetVisibility value; LCIDConversion(0) passes the locale as the
		/// first unmanaged argument for both get and set.
		/// </summary>
		[DispId(558)]
		XlSheetVisibility Visible
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(558)]
			[LCIDConversion(0)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(558)]
			[LCIDConversion(0)]
			[param: In]
			set;
		}
		[DispId(238)]
		Range Cells
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(238)]
			get;
		}
		/// <summary>
		/// Indexer named Range: Cell1 alone picks a range, for example by address text, and the
		/// optional Cell2 gives the opposite corner.
		/// </summary>
		[IndexerName("Range")]
		[DispId(197)]
		Range this[

			[In, MarshalAs(UnmanagedType.Struct)]
			object Cell1

			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object Cell2

		]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(197)]
			get;
		}
		[DispId(412)]
		Range UsedRange
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[LCIDConversion(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(412)]
			get;
		}
	}
}
