// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the host's file and color dialogs, shown as the plain
// WinForms dialogs.
using System;
using System.Linq;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.Windows
{
    /// <summary>The host's file-open dialog.</summary>
    public class OpenFileDialog
    {
        [Flags]
        public enum OpenFileDialogFlags
        {
            FilterDefault = 0,
            DoNotTransferRemoteFiles = 0x1,
            CurrentDirectory = 0x2,
        }

        private readonly string _title;
        private readonly string _defaultName;
        private readonly string _extension;

        /// <param name="extension">Extensions without dots, separated by ';' (e.g. "dwg;dwt").</param>
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            _title = title;
            _defaultName = defaultName;
            _extension = extension;
        }

        /// <summary>The chosen file.</summary>
        public string Filename { get; private set; }

        public WinForms.DialogResult ShowDialog()
        {
            using (var dialog = new WinForms.OpenFileDialog())
            {
                dialog.Title = _title;
                dialog.FileName = _defaultName ?? string.Empty;
                if (!string.IsNullOrEmpty(_extension))
                {
                    string patterns = string.Join(";", _extension.Split(';').Select(e => "*." + e.Trim()));
                    dialog.Filter = patterns + "|" + patterns;
                }
                var result = dialog.ShowDialog();
                if (result == WinForms.DialogResult.OK)
                    Filename = dialog.FileName;
                return result;
            }
        }
    }

    /// <summary>The host's color dialog.</summary>
    public class ColorDialog
    {
        public ColorDialog()
        {
        }

        public Colors.Color Color { get; set; }

        public bool IncludeByBlockByLayer { get; set; }

        public WinForms.DialogResult ShowDialog()
        {
            using (var dialog = new WinForms.ColorDialog())
            {
                if (Color != null)
                    dialog.Color = Color.ColorValue;
                var result = dialog.ShowDialog();
                if (result == WinForms.DialogResult.OK)
                    Color = Colors.Color.FromColor(dialog.Color);
                return result;
            }
        }
    }
}
