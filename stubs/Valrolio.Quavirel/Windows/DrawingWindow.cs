// Stand-in for the CAD host's drawing window: the native window of a document (Document.Window.Handle) with the view
// the drawing is shown in as its child, filling it. When the cursor moves over the view, the document's editor raises
// PointMonitor at the point under it (Editor.PointToWorld of the view position); a left click on the view tells the
// drawing window with WM_PARENTNOTIFY (WM_LBUTTONDOWN and the position), as the desktop tells a parent window that a
// child of it was clicked. Mono's WinForms does not send that notice itself, so the view hands it to WinForms' message
// dispatch for the drawing window's handle, where every NativeWindow on that handle gets it.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Valrolio.Quavirel.ApplicationServices;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.Windows
{
    /// <summary>A document's native window, with the drawing view as its child.</summary>
    internal sealed class DrawingWindow : WinForms.Control
    {
        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_LBUTTONDOWN = 0x0201;

        internal DrawingWindow()
        {
            Size = new Size(800, 600);
            Controls.Add(new View { Dock = WinForms.DockStyle.Fill });
        }

        /// <summary>The document whose window this is.</summary>
        private Document Document =>
            ApplicationServices.Core.Application.DocumentManager.Cast<Document>().FirstOrDefault(d => d.Window.NativeControl == this);

        /// <summary>Sends a message to a window through WinForms' own dispatch (the desktop's SendMessage).</summary>
        private static void Send(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam)
        {
            var xplatUI = typeof(WinForms.Control).Assembly.GetType("System.Windows.Forms.XplatUI");
            var msgType = typeof(WinForms.Control).Assembly.GetType("System.Windows.Forms.Msg");
            var send = xplatUI.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), msgType, typeof(IntPtr), typeof(IntPtr) }, null);
            send.Invoke(null, new object[] { handle, Enum.ToObject(msgType, msg), wParam, lParam });
        }

        /// <summary>The view: a child window of the drawing window.</summary>
        private sealed class View : WinForms.Control
        {
            private Document Document => (Parent as DrawingWindow)?.Document;

            protected override void OnMouseMove(WinForms.MouseEventArgs e)
            {
                base.OnMouseMove(e);
                var doc = Document;
                if (doc != null)
                    doc.Editor.RaisePointMonitor(doc.Editor.PointToWorld(e.Location));
            }

            protected override void OnMouseDown(WinForms.MouseEventArgs e)
            {
                base.OnMouseDown(e);
                if (e.Button != WinForms.MouseButtons.Left || Parent == null || !Parent.IsHandleCreated)
                    return;
                var p = Parent.PointToClient(PointToScreen(e.Location));
                Send(Parent.Handle, WM_PARENTNOTIFY, new IntPtr(WM_LBUTTONDOWN), new IntPtr((p.Y << 16) | (p.X & 0xFFFF)));
            }
        }
    }
}
