/*
 * Exposes a window's Size, Location and Icon as extension get and set methods that reject a null
 * window before forwarding to the property. GetWnd treats the window's UnmanagedObject as an HWND
 * and converts it to a CWnd reference.
 */
using System;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.Windows
{
	unsafe public static partial class WindowExtension
	{
		/// <summary>
		/// The explicit cast throws InvalidCastException if the Window is not a DisposableWrapper,
		/// and a null window fails before AsCWnd is reached.
		/// </summary>
		internal static NativeRef<CWnd> GetWnd(Window window)
		{
			return new NativeRef<HWND__>(((DisposableWrapper)window).UnmanagedObject).AsCWnd();
		}
	}

	unsafe public static partial class WindowExtension
	{
		public static System.Drawing.Size GetSize(this Valrolio.Quavirel.Windows.Window window)
		{
			// Extension methods can be invoked on a null reference, so the explicit check replaces
			// a NullReferenceException with ArgumentNullException; no parameter name is given.
			if (window == null)
				throw new ArgumentNullException();
			return window.Size;
		}
		
		public static void SetSize(this Valrolio.Quavirel.Windows.Window window, System.Drawing.Size value)
		{
			if (window == null)
				throw new ArgumentNullException();
			window.Size = value;
		}
		
		public static System.Drawing.Point GetLocation(this Valrolio.Quavirel.Windows.Window window)
		{
			if (window == null)
				throw new ArgumentNullException();
			return window.Location;
		}
		
		public static void SetLocation(this Valrolio.Quavirel.Windows.Window window, System.Drawing.Point value)
		{
			if (window == null)
				throw new ArgumentNullException();
			window.Location = value;
		}

		public static System.Drawing.Icon GetIcon(this Valrolio.Quavirel.Windows.Window window)
		{
			if (window == null)
				throw new ArgumentNullException();
			return window.Icon;
		}
		
		public static void SetIcon(this Valrolio.Quavirel.Windows.Window window, System.Drawing.Icon value)
		{
			if (window == null)
				throw new ArgumentNullException();
			window.Icon = value;
		}
	}
}
