// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the application (ApplicationServices.Core.Application):
// its documents, system variables, main window, Idle and BeginQuit.
using System;
using System.Collections.Generic;
using System.IO;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.ApplicationServices
{
    public delegate void BeginQuitEventHandler(object sender, EventArgs e);
}

namespace Valrolio.Quavirel.ApplicationServices.Core
{
    /// <summary>The running application.</summary>
    public sealed class Application
    {
        private static readonly DocumentCollection s_documents = new DocumentCollection();
        private static readonly DocumentWindowCollection s_documentWindows = new DocumentWindowCollection();
        private static readonly Windows.Window s_mainWindow = new Windows.Window();
        private static readonly Dictionary<string, object> s_systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            // The stand-in's own folder: it names no edition of the host.
            { "ACADPREFIX", Path.GetDirectoryName(typeof(Application).Assembly.Location) + Path.DirectorySeparatorChar },
            { "PLATFORM", "Valrolio.Quavirel stand-in (" + (Environment.Is64BitProcess ? "x64" : "x86") + ")" },
            { "CMDECHO", (short)1 },
            { "FILEDIA", (short)1 },
            { "DBMOD", (short)0 },
            { "BLOCKEDITOR", (short)0 },
            { "REFEDITNAME", string.Empty },
            { "SAVEFILE", string.Empty },
            { "ISAVEBAK", (short)1 },
            { "PICKBOX", (short)3 },
            { "GRIDMODE", (short)0 },
            { "GRIDUNIT", new Point2d(10.0, 10.0) },
            { "SNAPMODE", (short)0 },
            { "SNAPUNIT", new Point2d(10.0, 10.0) },
            { "MODEMACRO", string.Empty },
        };

        private static bool s_quitting;

        private Application()
        {
        }

        public static DocumentCollection DocumentManager
        {
            get { return s_documents; }
        }

        internal static DocumentWindowCollection DocumentWindowCollection
        {
            get { return s_documentWindows; }
        }

        /// <summary>The application's main window: the stand-in has no native one.</summary>
        public static Windows.Window MainWindow
        {
            get { return s_mainWindow; }
        }

        /// <summary>Raised while the command line waits for input at the command prompt.</summary>
        public static event EventHandler Idle;

        /// <summary>Raised once when the application is asked to quit (the QUIT command).</summary>
        public static event BeginQuitEventHandler BeginQuit;

        internal static bool IsSystemVariable(string name)
        {
            return name != null && s_systemVariables.ContainsKey(name);
        }

        /// <summary>Value of a system variable. Throws for a name the stand-in does not hold.</summary>
        public static object GetSystemVariable(string name)
        {
            object value;
            if (name == null || !s_systemVariables.TryGetValue(name, out value))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "system variable " + name);
            // The active drawing's own in-place edit (RefEdit.cs).
            if (string.Equals(name, "REFEDITNAME", StringComparison.OrdinalIgnoreCase))
                return RefEdit.EditName(s_documents.MdiActiveDocument);
            return value;
        }

        /// <summary>Sets a system variable, converted to the type it holds. Throws for a name the stand-in does not hold.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            object old;
            if (name == null || !s_systemVariables.TryGetValue(name, out old))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "system variable " + name);
            if (old != null && value != null && old.GetType() != value.GetType() && value is IConvertible && old is IConvertible)
                value = Convert.ChangeType(value, old.GetType());
            s_systemVariables[name] = value;
        }

        /// <summary>Shows the form as a modal dialog.</summary>
        public static WinForms.DialogResult ShowModalDialog(WinForms.Form formToShow)
        {
            return formToShow.ShowDialog();
        }

        /// <summary>No screen: nothing to update.</summary>
        public static void UpdateScreen()
        {
        }

        internal static void RaiseIdle()
        {
            Idle?.Invoke(null, EventArgs.Empty);
        }

        internal static void RaiseBeginQuit()
        {
            if (s_quitting)
                return;
            s_quitting = true;
            BeginQuit?.Invoke(null, EventArgs.Empty);
        }
    }
}
