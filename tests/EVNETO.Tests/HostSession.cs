using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using WinFormsApplication = System.Windows.Forms.Application;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.ApplicationServices;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// One start of the plug-in on the stand-in host, as the host joins it: one drawing, the plug-in's commands
    /// registered, then Initialize(). The test's own call sets ACADPREFIX to an electrical edition first, so the jobs
    /// begin behind the edition check. ApplicationData points at a fresh folder of the session's own.
    /// Everything that touches the host runs on one STA thread of its own, as the host's main thread would.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        public static readonly string AppDataRoot = Path.Combine(Path.GetTempPath(), "evneto-tests-" + Guid.NewGuid().ToString("N"));

        public ExtendApplication Plugin { get; private set; }
        public StringWriter Output { get; } = new StringWriter();

        private static readonly BlockingCollection<Action> hostWork = new BlockingCollection<Action>();
        private static readonly Thread hostThread = StartHostThread();

        private static Thread StartHostThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in hostWork.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        /// <summary>Runs f on the host thread and returns its result (or throws what it threw).</summary>
        public static T OnHost<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            hostWork.Add(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            if (!done.Wait(TimeSpan.FromMinutes(3)))
                throw new TimeoutException("the host did not come back; open forms: " + OpenFormNames() + "; it last wrote: " + Tail(sessionOutput));
            if (error == null && dialogError != null)
                error = new InvalidOperationException("answering a dialog failed", dialogError);
            dialogError = null;
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void OnHost(Action action)
        {
            OnHost(() => { action(); return 0; });
        }

        private static StringWriter sessionOutput;
        private static Exception dialogError;

        private static string OpenFormNames()
        {
            try
            {
                return string.Join(", ", WinFormsApplication.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " '" + f.Text + "' " + f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(f)));
            }
            catch (Exception e)
            {
                return "(" + e.Message + ")";
            }
        }

        private static string Tail(StringWriter writer)
        {
            string text = writer == null ? "" : writer.ToString();
            return text.Length > 2000 ? text.Substring(text.Length - 2000) : text;
        }

        public HostSession()
        {
            sessionOutput = Output;
            OnHost(Start);
        }

        private void Start()
        {
            Directory.CreateDirectory(AppDataRoot);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppDataRoot);
            CommandLine.Output = TextWriter.Synchronized(Output);
            CoreApplication.DocumentManager.Add(null);
            CommandLine.RegisterCommands(typeof(ExtendApplication).Assembly);
            CoreApplication.SetSystemVariable("ACADPREFIX", @"C:\Program Files\QUAVIREL Electrical\");
            Plugin = new ExtendApplication();
            Plugin.Initialize();
            RunOnHost("");
        }

        /// <summary>Runs the given command lines (and what the start queued) until the input ends; returns what was written.</summary>
        public string Run(string lines)
        {
            return OnHost(() => RunOnHost(lines));
        }

        private string RunOnHost(string lines)
        {
            int start = Output.GetStringBuilder().Length;
            CommandLine.Input = new StringReader(lines);
            CommandLine.Run();
            return Output.ToString().Substring(start);
        }

        /// <summary>Answers the next modal dialog of type T from inside its own message loop.</summary>
        public static void AnswerDialog<T>(Action<T> answer) where T : Form
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                var form = WinFormsApplication.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
                if (form == null)
                    return;
                WinFormsApplication.Idle -= handler;
                try
                {
                    answer(form);
                }
                catch (Exception error)
                {
                    // A failed answer closes the dialog and fails the test, instead of leaving the host waiting.
                    dialogError = error;
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            WinFormsApplication.Idle += handler;
        }

        public void Dispose()
        {
            OnHost(() => Plugin.Terminate());
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostSession>
    {
    }
}
