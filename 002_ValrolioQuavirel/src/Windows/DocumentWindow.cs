/*
 * Wraps a native document window. Create builds the wrapper and registers it under its native
 * pointer with the application's DocumentWindowCollection; it returns null for a null pointer or
 * when that collection is missing. Document asks the native side for a wrapper address and turns
 * it into an RXObject. The Loaded and Updated events keep their own delegates; subscribing takes
 * reactor references (2 for Updated, 4 for Loaded), the last removal releases them, and disposal
 * releases the reactor before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;

namespace Valrolio.Quavirel.Windows
{
	#region DocumentWindow
	#region Class Definition
	[Wrapper("AcApDocWindow")]
	unsafe public partial class DocumentWindow : Window
	{
		internal NativeRef<GcApDocWindow> GetImpObj()
		{
			return new NativeRef<GcApDocWindow>(UnmanagedObject);
		}
		
		internal static DocumentWindow Create(NativeRef<GcApDocWindow> docWindow)
		{
			if (docWindow.IsNull())
				return null;
			// Without an application-level collection the wrapper is not created at all, so
			// callers must handle null.
			DocumentWindowCollection docWindows = Valrolio.Quavirel.ApplicationServices.Application.DocumentWindowCollection;
			if (docWindows == null)
				return null;
			DocumentWindow docWindowObj = new DocumentWindow(docWindow);
			// Registration is keyed by the native pointer, the same key that the collection's
			// callbacks pass in.
			docWindows.AddDocumentWindow(docWindow.Ptr, docWindowObj);
			return docWindowObj;
		}
		
		internal virtual object GetDocumentInternal()
		{
			// The native call returns an address, which is converted to IntPtr and handed to
			// RXObject.Create.
			IntPtr pUnk = new IntPtr((Valrolio.Quavirel.ApplicationServices.Document.GcApCreateWrapperForDbObject(GetImpObj())));
			return RXObject.Create(pUnk, false);
		}

		/// <summary>
		/// Raises only when a handler is attached, with empty EventArgs.
		/// </summary>
		internal void OnDocumentWindowLoaded()
		{
			if (m_pDocumentWindowLoadedEvent != null)
				m_pDocumentWindowLoadedEvent(this, new EventArgs());
		}
		
		internal void OnDocumentWindowUpdated()
		{
			if (m_pDocumentWindowUpdatedEvent != null)
				m_pDocumentWindowUpdatedEvent(this, new EventArgs());
		}

		/// <summary>
		/// This override deletes no native object, so the native window stays owned by the host.
		/// </summary>
		protected override void DeleteUnmanagedObject()
		{
		}
	}
	#endregion
	
	#region Properties
	public partial class DocumentWindow
	{
		public object Document
		{
			get
			{
				return GetDocumentInternal(); 
			}
		}
	}
	#endregion
	
	#region Events
	public partial class DocumentWindow
	{
		#region Declarations
		private DocumentWindowLoadedEventHandler m_pDocumentWindowLoadedEvent;
		private DocumentWindowUpdatedEventHandler m_pDocumentWindowUpdatedEvent;
		private NativeRef<GcMgApDocWindowReactor> m_pDocWindowReactor;
		#endregion
		
		#region Events
		/// <summary>
		/// Every add takes a reactor reference with argument 2; the release happens only when
		/// removing a handler leaves the delegate null.
		/// </summary>
		public event DocumentWindowUpdatedEventHandler DocumentWindowUpdated
		{
			add
			{
				m_pDocumentWindowUpdatedEvent += value;
				reactorAddRef(2);
			}
			remove
			{
				m_pDocumentWindowUpdatedEvent = (DocumentWindowUpdatedEventHandler)System.Delegate.Remove(m_pDocumentWindowUpdatedEvent, value);
				if (null == m_pDocumentWindowUpdatedEvent)
					reactorRelease(2);
			}
		}
		
		public event DocumentWindowLoadedEventHandler DocumentWindowLoaded
		{
			add
			{
				m_pDocumentWindowLoadedEvent += value;
				reactorAddRef(4);
			}
			remove
			{
				m_pDocumentWindowLoadedEvent = (DocumentWindowLoadedEventHandler)System.Delegate.Remove(m_pDocumentWindowLoadedEvent, value);
				if (null == m_pDocumentWindowLoadedEvent)
					reactorRelease(4);
			}
		}
		#endregion
	}
	#endregion

	#region Disposable Implementation
	public partial class DocumentWindow
	{
		/// <summary>
		/// The finally block makes base.Dispose(true) run even if reactorRelease throws; the
		/// finalizer path skips reactorRelease and calls only the base.
		/// </summary>
		[HandleProcessCorruptedStateExceptions()]
		override protected void Dispose(bool isDisposing)
		{
			if (isDisposing)
				try { reactorRelease(); }
				finally { base.Dispose(true); }
			else
				base.Dispose(false);
		}
	}
	#endregion	
	#endregion	
}
