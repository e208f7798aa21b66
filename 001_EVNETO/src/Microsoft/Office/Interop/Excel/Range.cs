/*
 * Declares the part of the Excel Range COM interface this program uses: column and row subranges,
 * cell count, cell indexing, resizing and value access. TypeIdentifier with the GUID lets this
 * local declaration stand for the real Excel type.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier, Guid("00020846-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public partial interface Range : IEnumerable

	{
		/// <summary>
		/// The interface is InterfaceIsIDispatch, so each call goes through IDispatch by its
		/// DispId; these ids must match Excel's, and member order does not matter.
		/// </summary>
		[DispId(241)]
		Range Columns
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(241)]
			get;
		}
		[DispId(118)]
		int Count
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[DispId(118)]
			get;
		}
		/// <summary>
		/// Default member at DispId 0; both indices are optional objects, so a caller may pass one
		/// or two, and Excel counts rows and columns from 1.
		/// </summary>
		[IndexerName("_Default")]
		[DispId(0)]
		object this[

			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object RowIndex

			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object ColumnIndex

		]
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[param: In]
			[param: Optional]
			[param: MarshalAs(UnmanagedType.Struct)]
			[DispId(0)]
			set;
		}

		/// <summary>
		/// Declared as a get_ method because C# cannot declare a property that takes parameters.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(256)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Range get_Resize(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object RowSize
			, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object ColumnSize
		);
		[DispId(258)]
		Range Rows
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(258)]
			get;
		}
		/// <summary>
		/// Value takes an optional data-type argument, so it is split the same way into get_Value
		/// and set_Value, both on DispId 6.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(6)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object get_Value(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object RangeValueDataType
		);
		/// <summary>
		/// The value to store is the second argument, p1, after the optional data type.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(6)]
		void set_Value(
			[In, Optional, MarshalAs(UnmanagedType.Struct)]
			object RangeValueDataType, [In, Optional, MarshalAs(UnmanagedType.Struct)]
			object p1
		);
	}
}
