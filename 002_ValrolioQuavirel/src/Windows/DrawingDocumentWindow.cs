/*
 * Wraps a native drawing-document window as a subclass of DocumentWindow. Its Create mirrors
 * DocumentWindow.Create: it returns null for a null pointer or a missing application collection,
 * and otherwise registers the new wrapper under its base-window pointer.
 */
using System;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;

namespace Valrolio.Quavirel.Windows
{
	#region DrawingDocumentWindow
	#region Class Definition
	[Wrapper("AcApDwgDocWindow")]
	unsafe public partial class DrawingDocumentWindow : DocumentWindow
	{
		#region Constructor
		internal static DrawingDocumentWindow Create(NativeRef<GcApDwgDocWindow> docWindow)
		{
			if (docWindow.IsNull())
				return null;
			DocumentWindowCollection docWindows = Valrolio.Quavirel.ApplicationServices.Application.DocumentWindowCollection;
			if (docWindows == null)
				return null;
			DrawingDocumentWindow docWindowObj = new DrawingDocumentWindow(docWindow);
			// The cast to the base window pointer keeps the registration key the same type the
			// collection's callbacks use.
			docWindows.AddDocumentWindow((GcApDocWindow*)docWindow.Ptr, docWindowObj);
			return docWindowObj;
		}

		private protected DrawingDocumentWindow(NativeRef<GcApDwgDocWindow> docWindow) : base((GcApDocWindow*)docWindow.Ptr)
		{
			try { throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet); }
			finally { base.Dispose(true); }
		}
		#endregion
	}
	#endregion

	#region Properties
	public partial class DrawingDocumentWindow
	{
		/// <summary>
		/// This Document is typed Document and hides DocumentWindow.Document, which returns object;
		/// which one is used depends on the reference's static type.
		/// </summary>
		public Document Document
		{
			get { throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);}
		}
	}
	#endregion
	#endregion
}
