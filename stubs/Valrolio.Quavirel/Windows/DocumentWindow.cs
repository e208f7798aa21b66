// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the host side of DocumentWindow (constructors and reactor
// reference slots) next to its part-2 file.
using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.Windows
{
    public unsafe partial class DocumentWindow
    {
        private readonly int[] m_reactorRefs = new int[8];

        internal DocumentWindow(NativeRef<GcApDocWindow> docWindow)
            : this(docWindow.Ptr)
        {
        }

        private protected DocumentWindow(GcApDocWindow* docWindow)
            : base(new IntPtr(docWindow), false)
        {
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

        /// <summary>Drops every reactor reference (on dispose).</summary>
        internal void reactorRelease()
        {
            Array.Clear(m_reactorRefs, 0, m_reactorRefs.Length);
        }
    }
}
