// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Window, the host's wrapper of a window. A window backed by
// a WinForms form (a palette set) hands its properties to that form; the others (main window, document windows) only
// keep the values; a document window has a native handle of its own (a hidden drawing window, DrawingWindow.cs, made when first asked for), so that forms can be owned by it.
using System;
using System.Drawing;
using Valrolio.Quavirel.Runtime;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.Windows
{
    /// <summary>A host window.</summary>
    public class Window : DisposableWrapper, WinForms.IWin32Window
    {
        private Size _size;
        private Point _location;
        private Icon _icon;
        private bool _visible;
        private bool _hasNative;
        private WinForms.Control _native;

        internal Window()
        {
        }

        /// <summary>A document's window: it has a native window (handle) of its own.</summary>
        internal static Window ForDocument()
        {
            return new Window { _hasNative = true };
        }

        internal Window(IntPtr unmanagedObject, bool autoDelete)
            : base(unmanagedObject, autoDelete)
        {
        }

        /// <summary>The form that shows this window, if any.</summary>
        internal virtual WinForms.Form Form
        {
            get { return null; }
        }

        /// <summary>Window handle: the form's, else the document window's own, else none.</summary>
        public IntPtr Handle
        {
            get
            {
                if (Form != null)
                    return Form.Handle;
                if (_hasNative && !IsDisposed && _native == null)
                    _native = new DrawingWindow();
                return _native != null && !_native.IsDisposed ? _native.Handle : IntPtr.Zero;
            }
        }

        /// <summary>The document window's native control, once made.</summary>
        internal WinForms.Control NativeControl => _native;

        protected override void Dispose(bool disposing)
        {
            if (disposing && _native != null)
                _native.Dispose();
            base.Dispose(disposing);
        }

        public Size Size
        {
            get { return Form != null ? Form.Size : _size; }
            set
            {
                if (Form != null)
                    Form.Size = value;
                else
                    _size = value;
            }
        }

        public Point Location
        {
            get { return Form != null ? Form.Location : _location; }
            set
            {
                if (Form != null)
                    Form.Location = value;
                else
                    _location = value;
            }
        }

        public Icon Icon
        {
            get { return Form != null ? Form.Icon : _icon; }
            set
            {
                if (Form != null)
                    Form.Icon = value;
                else
                    _icon = value;
            }
        }

        public bool Visible
        {
            get { return Form != null ? Form.Visible : _visible; }
            set
            {
                if (Form != null)
                    Form.Visible = value;
                else
                    _visible = value;
            }
        }

        public void Focus()
        {
            if (Form != null)
                Form.Activate();
        }
    }
}
