// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): PaletteSet, shown as a plain WinForms tool window with
// one tab per added control.
using System;
using System.Collections.Generic;
using System.Drawing;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.Windows
{
    /// <summary>Sides a palette set may dock to.</summary>
    [Flags]
    public enum DockSides
    {
        None = 0,
        Left = 0x1000,
        Right = 0x2000,
        Top = 0x4000,
        Bottom = 0x8000,
    }

    /// <summary>Looks of a palette set.</summary>
    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 0x2,
        ShowAutoHideButton = 0x4,
        ShowCloseButton = 0x8,
        Snappable = 0x20,
        ShowTabbedDocument = 0x40,
    }

    /// <summary>One palette (tab) of a palette set.</summary>
    public class Palette
    {
        internal Palette(string name, WinForms.TabPage page)
        {
            Name = name;
            Page = page;
        }

        public string Name { get; }

        internal WinForms.TabPage Page { get; }
    }

    /// <summary>A set of palettes: a tool window whose tabs show the added controls.</summary>
    public class PaletteSet : Window
    {
        private readonly string _name;
        private readonly List<Palette> _palettes = new List<Palette>();
        private WinForms.Form _form;
        private WinForms.TabControl _tabs;

        public PaletteSet(string name)
            : this(name, Guid.Empty)
        {
        }

        public PaletteSet(string name, Guid toolId)
        {
            _name = name;
        }

        /// <summary>The form, made when first needed.</summary>
        internal override WinForms.Form Form
        {
            get
            {
                if (_form == null && !IsDisposed)
                {
                    _form = new WinForms.Form
                    {
                        Text = _name,
                        FormBorderStyle = WinForms.FormBorderStyle.SizableToolWindow,
                        ShowInTaskbar = false,
                        StartPosition = WinForms.FormStartPosition.Manual,
                        Location = new Point(0, 0),
                    };
                    _tabs = new WinForms.TabControl { Dock = WinForms.DockStyle.Fill };
                    _form.Controls.Add(_tabs);
                    // Closing a palette set hides it, as the host does.
                    _form.FormClosing += (sender, e) =>
                    {
                        if (e.CloseReason == WinForms.CloseReason.UserClosing)
                        {
                            e.Cancel = true;
                            _form.Hide();
                        }
                    };
                }
                return _form;
            }
        }

        public int Count
        {
            get { return _palettes.Count; }
        }

        public Palette this[int index]
        {
            get { return _palettes[index]; }
        }

        public DockSides Dock { get; set; }

        public PaletteSetStyles Style { get; set; }

        public Size MinimumSize
        {
            get { return Form.MinimumSize; }
            set { Form.MinimumSize = value; }
        }

        /// <summary>Adds a palette showing the control.</summary>
        public object Add(string name, WinForms.Control control)
        {
            var form = Form;
            var page = new WinForms.TabPage(name);
            control.Dock = WinForms.DockStyle.Fill;
            page.Controls.Add(control);
            _tabs.TabPages.Add(page);
            var palette = new Palette(name, page);
            _palettes.Add(palette);
            return palette;
        }

        /// <summary>Brings the palette to the front.</summary>
        public void Activate(int index)
        {
            _tabs.SelectedTab = _palettes[index].Page;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _form != null)
            {
                _form.Dispose();
                _form = null;
            }
            base.Dispose(disposing);
        }
    }
}
