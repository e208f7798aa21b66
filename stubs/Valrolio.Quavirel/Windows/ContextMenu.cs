// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): context-menu extensions and their items.
using System;
using System.Collections.Generic;

namespace Valrolio.Quavirel.Windows
{
    /// <summary>Items that a plug-in adds to the host's context menu.</summary>
    public class ContextMenuExtension
    {
        private readonly List<MenuItem> _menuItems = new List<MenuItem>();

        public ContextMenuExtension()
        {
        }

        public IList<MenuItem> MenuItems
        {
            get { return _menuItems; }
        }
    }

    /// <summary>One context-menu item.</summary>
    public class MenuItem
    {
        public MenuItem(string value)
        {
            Text = value;
        }

        internal string Text { get; }

        public event EventHandler Click;
    }
}
