/*
 * Holds the managed side of the host's document windows. Native callbacks (the OnDocumentWindow
 * methods) look up the managed wrapper for a native window and turn each change into a
 * collection-changed or activation event; a window with no wrapper found raises nothing.
 * Enumeration walks a native window iterator and makes a wrapper for each item through
 * CreateDocumentWindow, whose Create methods register the new wrapper with the application's
 * collection. Each event subscription takes a reactor reference, with 2 for activation and 4 for
 * collection changes, and that reference is released once the last handler is removed. Explicit
 * disposal releases the native objects.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;

namespace Valrolio.Quavirel.ApplicationServices
{
	#region DocumentWindowCollection
	#region Class Definition
	unsafe public sealed partial class DocumentWindowCollection : ICollection, INotifyCollectionChanged, IDisposable
	{
		#region Declarations
		private NativeRef<std.map> m_pMap;
		private NativeRef<GcMgApDocWindowManagerReactor> m_pDocWindowReactor;
		/// <summary>
		/// Backing delegate for CollectionChanged; it is null while nobody is subscribed, which
		/// raise_CollectionChanged checks before invoking.
		/// </summary>
		private NotifyCollectionChangedEventHandler m_pCollectionChangedEvent;
		/// <summary>
		/// Backing delegate for DocumentWindowActivated; OnDocumentWindowActivated skips the lookup
		/// entirely while this is null.
		/// </summary>
		private DocumentWindowActivatedEventHandler m_pDocumentWindowActivatedEvent;
		#endregion
		
		#region Creation
		/// <summary>
		/// A non-null pointer is reinterpreted as a drawing-document window and wrapped by
		/// DrawingDocumentWindow.Create; a null pointer goes to DocumentWindow.Create, which
		/// returns null for it, so a null input yields null.
		/// </summary>
		internal static Windows.DocumentWindow CreateDocumentWindow(NativeRef<GcApDocWindow> docWindow)
		{
			if (!docWindow.IsNull())
				return Windows.DrawingDocumentWindow.Create(new NativeRef<GcApDwgDocWindow>(docWindow.Ptr));
			return Windows.DocumentWindow.Create(NativeRef<GcApDocWindow>.Null);
		}
		#endregion
		
		#region MDI Document Manager Functions: Sends notification when a document window changes
		/// <summary>
		/// Raises Add only when the native pointer is non-null and a wrapper is found for it.
		/// </summary>
		internal void OnDocumentWindowCreated(NativeRef<GcApDocWindow> docWindow)
		{
			if (!docWindow.IsNull())
			{
				Windows.DocumentWindow docWindowObj = LookupDocumentWindow(docWindow);
				if (docWindowObj != null)
					raise_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, docWindowObj));
			}
		}

		internal void OnDocumentWindowActivated(NativeRef<GcApDocWindow> docWindow)
		{
			if (!docWindow.IsNull() && m_pDocumentWindowActivatedEvent != null)
			{
				Windows.DocumentWindow docWindowObj = LookupDocumentWindow(docWindow);
				if (docWindowObj != null)
					m_pDocumentWindowActivatedEvent(this, new DocumentWindowActivatedEventArgs(docWindowObj));
			}
		}

		/// <summary>
		/// The Remove notification is raised before the entry is dropped, so the wrapper is still
		/// registered while handlers run; a window without a wrapper is neither reported nor
		/// removed.
		/// </summary>
		internal void OnDocumentWindowDestroyed(NativeRef<GcApDocWindow> docWindow)
		{
			if (!docWindow.IsNull())
			{
				Windows.DocumentWindow docWindowObj = LookupDocumentWindow(docWindow);
				if (docWindowObj != null)
				{
					raise_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, docWindowObj));
					RemoveDocumentWindow(docWindow);
				}
			}
		}

		/// <summary>
		/// The event args take the new index before the old one, matching the
		/// NotifyCollectionChangedEventArgs (action, item, index, oldIndex) constructor.
		/// </summary>
		internal void OnDocumentWindowMoved(NativeRef<GcApDocWindow> docWindow, int newIndex, int oldIndex)
		{
			if (!docWindow.IsNull())
			{
				Windows.DocumentWindow docWindowObj = LookupDocumentWindow(docWindow);
				if (docWindowObj != null)
					raise_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, docWindowObj, newIndex, oldIndex));
			}
		}
		
		/// <summary>
		/// Both pointers must be non-null and both wrappers must be found, otherwise no Replace
		/// event is raised; the new item is passed before the old one.
		/// </summary>
		internal void OnDocumentWindowReplaced(NativeRef<GcApDocWindow> newDocWindow, NativeRef<GcApDocWindow> oldDocWindow)
		{
			if (!(newDocWindow.IsNull() || oldDocWindow.IsNull()))
			{
				Windows.DocumentWindow newDocWindowObj = LookupDocumentWindow(newDocWindow);
				Windows.DocumentWindow oldDocWindowObj = LookupDocumentWindow(oldDocWindow);
				if (newDocWindowObj != null && oldDocWindowObj != null)
					raise_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newDocWindowObj, oldDocWindowObj));
			}
		}
		#endregion
	}
	#endregion

	#region Methods
	public sealed partial class DocumentWindowCollection
	{		
		/// <summary>
		/// Each call returns a fresh iterator, so separate enumerations do not share a position.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new DocumentWindowIterator();
		}

		/// <summary>
		/// Requires Count + index ≤ array.Length; for example, Count 3 and index 2 need an array of
		/// length at least 5, or ArgumentOutOfRangeException is thrown.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			int nSize = Count + index;
			if (array.Length < nSize)
				throw new ArgumentOutOfRangeException("index");
			
			// The do/while writes each enumerated window to consecutive slots starting at index;
			// an empty enumeration returns without writing anything.
			IEnumerator oEnum = GetEnumerator();
			if (oEnum.MoveNext() == false)
				return;
			do
				array.SetValue(oEnum.Current, index++);
			while (oEnum.MoveNext());
		}
	}
	#endregion
	
	#region Properties
	public sealed partial class DocumentWindowCollection
	{
		public bool IsSynchronized
		{
			get { return false; }
		}
		
		/// <summary>
		/// SyncRoot is null, so callers cannot lock on it; together with IsSynchronized returning
		/// false, access must be serialized by the caller.
		/// </summary>
		public object SyncRoot
		{
			get { return null; }
		}
	}
	#endregion
	
	#region Events
	public sealed partial class DocumentWindowCollection
	{
		/// <summary>
		/// Every add takes a reactor reference with argument 2, but the reference is released only
		/// when removing a handler leaves the delegate null.
		/// </summary>
		public event DocumentWindowActivatedEventHandler DocumentWindowActivated
		{
			add
			{
				m_pDocumentWindowActivatedEvent += value;
				reactorAddRef(2);
			}
			remove
			{
				m_pDocumentWindowActivatedEvent = (DocumentWindowActivatedEventHandler)System.Delegate.Remove(m_pDocumentWindowActivatedEvent, value);
				if (null == m_pDocumentWindowActivatedEvent)
					reactorRelease(2);
			}
		}

		/// <summary>
		/// Same scheme as DocumentWindowActivated, with argument 4 instead of 2.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				m_pCollectionChangedEvent += value;
				reactorAddRef(4);
			}
			remove
			{
				m_pCollectionChangedEvent = (NotifyCollectionChangedEventHandler)System.Delegate.Remove(m_pCollectionChangedEvent, value);
				if (null == m_pCollectionChangedEvent)
					reactorRelease(4);
			}
		}
		
		/// <summary>
		/// Does nothing when there are no subscribers, so the OnDocumentWindow callbacks can call
		/// it unconditionally.
		/// </summary>
		protected void raise_CollectionChanged(object value0, NotifyCollectionChangedEventArgs value1)
		{
			if (m_pCollectionChangedEvent != null)
				m_pCollectionChangedEvent(value0, value1);
		}
	}
	#endregion

	#region Disposable Implementation
	public sealed partial class DocumentWindowCollection
	{
		/// <summary>
		/// Native objects are released only on the explicit-dispose path; with isDisposing false
		/// nothing is done.
		/// </summary>
		protected void Dispose(bool isDisposing)
		{
			if (isDisposing)
				DisposeNativeObjects();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	#endregion
	#endregion
	
	#region DocumentWindowActivatedEventArgs
	#region Class Definition
	public class DocumentWindowActivatedEventArgs : EventArgs
	{
		#region Constructor
		internal DocumentWindowActivatedEventArgs(Windows.DocumentWindow docWindow)
		{
		}
		#endregion
	
		#region Properties
		public Windows.DocumentWindow DocumentWindow
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		#endregion
	}
	#endregion
	#endregion

	#region DocumentWindowCollection_Enumerator Implementation
	#region Class Definition
	unsafe internal partial class DocumentWindowIterator : DisposableWrapper, IEnumerator
	{
		/// <summary>
		/// While true, the next MoveNext clears the flag instead of advancing the native iterator,
		/// and Current throws.
		/// </summary>
		private bool m_bBeforeFirst;

		#region Constructor
		/// <summary>
		/// Reinterprets UnmanagedObject as the native iterator on every call; no typed pointer is
		/// cached.
		/// </summary>
		internal NativeRef<GcApDocWindowIterator> GetImpObj()
		{
			return new NativeRef<GcApDocWindowIterator>(this.UnmanagedObject);
		}
		#endregion

		#region Dispose

		/// <summary>
		/// When a native iterator is present, it is destroyed first and its handle freed
		/// afterwards; when none is present, this does nothing.
		/// </summary>
		protected override void DeleteUnmanagedObject()
		{
			if (!(GetImpObj().IsNull()))
			{
				NativeRef<GcApDocWindowIterator> pObj = GetImpObj();
				if (!pObj.IsNull())
				{
					pObj.Ref.Destroy();
					pObj.Free();
				}
			}
		}
		#endregion
	}
	#endregion
	#endregion

	#region Inteface Implementation
	unsafe internal partial class DocumentWindowIterator
	{
		/// <summary>
		/// Trace: with the flag set, the first call only clears it and reports whether the native
		/// iterator is already done; each later call advances with next() and then checks done().
		/// </summary>
		public virtual bool MoveNext()
		{
			if (m_bBeforeFirst)
				m_bBeforeFirst = false; 
			else
				GetImpObj().Ref.next();
			return !GetImpObj().Ref.done();
		}
		
		/// <summary>
		/// Enumeration cannot be restarted here; call GetEnumerator again for a new pass.
		/// </summary>
		public virtual void Reset()
		{
			throw new NotSupportedException();
		}
		
		/// <summary>
		/// Throws InvalidOperationException before the first MoveNext or after the end; otherwise
		/// every read builds and registers a new wrapper for the current native item.
		/// </summary>
		public virtual object Current
		{
			get 
			{ 
				if (m_bBeforeFirst || GetImpObj().Ref.done())
					throw new InvalidOperationException();
				return DocumentWindowCollection.CreateDocumentWindow(GetImpObj().Ref.item());
			}
		}
	}
	#endregion
}
