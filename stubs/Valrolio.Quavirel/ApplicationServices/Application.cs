// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): ApplicationServices.Application, the application as the
// older namespace names it; it hands every call to ApplicationServices.Core.Application.
using System;
using System.Collections.Generic;
using System.Dynamic;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Windows;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.ApplicationServices
{
    /// <summary>The running application.</summary>
    public sealed class Application
    {
        private static readonly Dictionary<RXClass, List<ContextMenuExtension>> s_contextMenus = new Dictionary<RXClass, List<ContextMenuExtension>>();
        private static object s_acadApplication;

        private Application()
        {
        }

        /// <summary>The late-bound application object: ZoomExtents() (nothing to zoom without a screen).</summary>
        public static object AcadApplication
        {
            get
            {
                if (s_acadApplication == null)
                {
                    dynamic acad = new ExpandoObject();
                    acad.ZoomExtents = (Action)(() => { });
                    s_acadApplication = acad;
                }
                return s_acadApplication;
            }
        }

        public static DocumentCollection DocumentManager
        {
            get { return Core.Application.DocumentManager; }
        }

        public static DocumentWindowCollection DocumentWindowCollection
        {
            get { return Core.Application.DocumentWindowCollection; }
        }

        public static Window MainWindow
        {
            get { return Core.Application.MainWindow; }
        }

        public static event EventHandler Idle
        {
            add { Core.Application.Idle += value; }
            remove { Core.Application.Idle -= value; }
        }

        public static event BeginQuitEventHandler BeginQuit
        {
            add { Core.Application.BeginQuit += value; }
            remove { Core.Application.BeginQuit -= value; }
        }

        public static object GetSystemVariable(string name)
        {
            return Core.Application.GetSystemVariable(name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            Core.Application.SetSystemVariable(name, value);
        }

        public static WinForms.DialogResult ShowModalDialog(WinForms.Form formToShow)
        {
            return Core.Application.ShowModalDialog(formToShow);
        }

        public static void UpdateScreen()
        {
            Core.Application.UpdateScreen();
        }

        /// <summary>Adds items to the context menu of objects of the class (kept; the stand-in shows no context menu).</summary>
        public static void AddObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension menuExtension)
        {
            List<ContextMenuExtension> list;
            if (!s_contextMenus.TryGetValue(rxClass, out list))
                s_contextMenus.Add(rxClass, list = new List<ContextMenuExtension>());
            list.Add(menuExtension);
        }

        public static void RemoveObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension menuExtension)
        {
            List<ContextMenuExtension> list;
            if (s_contextMenus.TryGetValue(rxClass, out list))
                list.Remove(menuExtension);
        }
    }
}
