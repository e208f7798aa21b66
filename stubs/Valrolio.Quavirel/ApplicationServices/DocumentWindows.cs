// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the host side of document windows and in-place text
// editing that the part-2 files build on: the window registry of DocumentWindowCollection, its iterator, the native
// struct shims, TextEditor and the event delegates. The stand-in has no native document windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.ApplicationServices
{
    public delegate void DocumentWindowActivatedEventHandler(object sender, DocumentWindowActivatedEventArgs e);

    public delegate void DocumentWindowLoadedEventHandler(object sender, EventArgs e);

    public delegate void DocumentWindowUpdatedEventHandler(object sender, EventArgs e);

    /// <summary>The application's document windows: wrappers registered by their native window.</summary>
    public sealed unsafe partial class DocumentWindowCollection
    {
        private readonly Dictionary<IntPtr, Windows.DocumentWindow> m_windows = new Dictionary<IntPtr, Windows.DocumentWindow>();
        private readonly int[] m_reactorRefs = new int[8];

        internal DocumentWindowCollection()
        {
        }

        public int Count
        {
            get { return m_windows.Count; }
        }

        internal void AddDocumentWindow(GcApDocWindow* docWindow, Windows.DocumentWindow wrapper)
        {
            m_windows[new IntPtr(docWindow)] = wrapper;
        }

        internal Windows.DocumentWindow LookupDocumentWindow(NativeRef<GcApDocWindow> docWindow)
        {
            Windows.DocumentWindow wrapper;
            return m_windows.TryGetValue(new IntPtr(docWindow.Ptr), out wrapper) ? wrapper : null;
        }

        internal void RemoveDocumentWindow(NativeRef<GcApDocWindow> docWindow)
        {
            m_windows.Remove(new IntPtr(docWindow.Ptr));
        }

        internal void DisposeNativeObjects()
        {
            foreach (var wrapper in new List<Windows.DocumentWindow>(m_windows.Values))
                wrapper.Dispose();
            m_windows.Clear();
        }

        internal void reactorAddRef(int slot)
        {
            m_reactorRefs[slot]++;
        }

        internal void reactorRelease(int slot)
        {
            if (m_reactorRefs[slot] > 0)
                m_reactorRefs[slot]--;
        }
    }

    /// <summary>Walks the native document windows: the stand-in's native iterator is at its end at once.</summary>
    internal unsafe partial class DocumentWindowIterator
    {
        internal DocumentWindowIterator()
            : base(Marshal.AllocHGlobal(sizeof(GcApDocWindowIterator)), true)
        {
            m_bBeforeFirst = true;
        }
    }

    /// <summary>Base of the host's text editors.</summary>
    public class TextEditor : DisposableWrapper
    {
        protected internal TextEditor(IntPtr unmanagedPointer, bool autoDelete)
            : base(unmanagedPointer, autoDelete)
        {
        }
    }

    /// <summary>Native document window (shim).</summary>
    internal struct GcApDocWindow
    {
    }

    /// <summary>Native drawing document window (shim).</summary>
    internal struct GcApDwgDocWindow
    {
    }

    /// <summary>Native iterator over the document windows (shim): there are none.</summary>
    internal struct GcApDocWindowIterator
    {
        public bool done()
        {
            return true;
        }

        public void next()
        {
        }

        public NativeRef<GcApDocWindow> item()
        {
            return NativeRef<GcApDocWindow>.Null;
        }

        public void Destroy()
        {
        }
    }

    /// <summary>Native in-place text editor (shim).</summary>
    internal struct GcEdInplaceTextEditor
    {
    }

    /// <summary>Native in-place text editor settings (shim): default values.</summary>
    internal struct GcEdInplaceTextEditorSettings
    {
        public double definedHeight()
        {
            return 0.0;
        }

        public bool isSimpleMText()
        {
            return false;
        }

        public bool isTabSupported()
        {
            return false;
        }

        public int type()
        {
            return 0;
        }

        public int flags()
        {
            return 0;
        }
    }

    /// <summary>Native reactor on a document window (shim).</summary>
    internal struct GcMgApDocWindowReactor
    {
    }

    /// <summary>Native reactor on the document window manager (shim).</summary>
    internal struct GcMgApDocWindowManagerReactor
    {
    }
}
