// Stand-in for the CAD host: the start program. It does the host's part and no more: it makes the application with one
// drawing (the .dwg file named on its command line, else a new drawing), loads EVNETO.dll from its own folder,
// registers its commands, calls Initialize() on its IExtensionApplication, runs the command line from standard input
// until QUIT or end of input, then calls Terminate().
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Exception = System.Exception;

namespace Host
{
    internal static class Program
    {
        private const string PlugInFileName = "EVNETO.dll";

        [STAThread]
        private static int Main(string[] args)
        {
            DocumentCollection documents = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager;
            try
            {
                if (args.Length > 0)
                    documents.Open(args[0], false);
                else
                    documents.Add(null);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot open the drawing: " + e.Message);
                return 1;
            }

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Assembly plugIn = Assembly.LoadFrom(Path.Combine(folder, PlugInFileName));
            CommandLine.RegisterCommands(plugIn);

            IExtensionApplication application = CreateExtensionApplication(plugIn);
            if (application == null)
            {
                CommandLine.Write(PlugInFileName + " holds no IExtensionApplication: Initialize() is not called." + Environment.NewLine);
            }
            else
            {
                try
                {
                    application.Initialize();
                }
                catch (Exception e)
                {
                    CommandLine.Write("Initialize() failed: " + e + Environment.NewLine);
                }
            }

            CommandLine.Run();
            // End of input quits as QUIT does (BeginQuit is raised once either way).
            CommandLine.Execute("QUIT");

            if (application != null)
            {
                try
                {
                    application.Terminate();
                }
                catch (Exception e)
                {
                    CommandLine.Write("Terminate() failed: " + e + Environment.NewLine);
                }
            }
            return 0;
        }

        /// <summary>An instance of the plug-in's IExtensionApplication class, or null when it has none.</summary>
        private static IExtensionApplication CreateExtensionApplication(Assembly plugIn)
        {
            Type[] types;
            try
            {
                types = plugIn.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            Type type = types.FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
            return type == null ? null : (IExtensionApplication)Activator.CreateInstance(type);
        }
    }
}
