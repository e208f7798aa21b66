/*
 * Wraps a COM document object as a Document through its IUnknown pointer, and closes a Document
 * through CloseInternal, passing false with a file name or true with null.
 */
using System;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.ApplicationServices
{
	unsafe public static partial class DocumentExtension
	{
		public static Document FromAcadDocument(object acadDocument)
		{
			// GetIUnknownForObject returns a reference-counted IUnknown pointer, which
			// FromAcadDocumentWorker receives wrapped in a NativeRef.
			IntPtr pUnk = Marshal.GetIUnknownForObject(acadDocument);

			return FromAcadDocumentWorker(new NativeRef<IUnknown>(pUnk));
		}

		public static void CloseAndSave(this Document doc, string fileName)
		{
			CloseInternal(doc, false, fileName);
		}

		public static void CloseAndDiscard(this Document doc)
		{
			CloseInternal(doc, true, null);
		}
	}
}
