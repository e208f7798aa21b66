// Stand-in for the CAD host's side of its native engine library GCCORE.DLL (whose exports stubs/GcCore stands in for):
// the two calls the plug-in makes there, gcedInvoke and gcedPostCommand, come back here and are done through the
// stand-in's command line. Invoke takes the list ("Command" name answers...) and runs the command with its answers at
// once, as the host's invoke waits for it; PostCommand queues a command string on the command line's input, a LISP
// (command "X" "Y" ...) as the command X and its answers.
using System;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.DatabaseServices;

namespace Valrolio.Quavirel.ApplicationServices
{
    internal static class NativeEngine
    {
        private const int RTNORM = 5100;
        private const int RTERROR = -5001;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InvokeHandler(IntPtr request, IntPtr answer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PostHandler(IntPtr command);

        // Kept in static fields: the library holds only their function pointers.
        private static readonly InvokeHandler s_invoke = Invoke;
        private static readonly PostHandler s_post = Post;
        private static bool s_registered;

        [DllImport("gccore", EntryPoint = "gccore_set_handlers")]
        private static extern void SetHandlers(InvokeHandler invoke, PostHandler post);

        /// <summary>Hands the callbacks to the engine library (once); without the library there is nothing to do.</summary>
        internal static void Register()
        {
            if (s_registered)
                return;
            s_registered = true;
            try
            {
                SetHandlers(s_invoke, s_post);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>gcedInvoke: the request is a <see cref="ResultBuffer.ResbufObject"/>; "Command" runs the command that follows with the answers after it.</summary>
        private static int Invoke(IntPtr request, IntPtr answer)
        {
            try
            {
                ResultBuffer rb = ResultBuffer.FromResbuf(request);
                TypedValue[] values = rb == null ? new TypedValue[0] : rb.AsArray();
                Document doc = Core.Application.DocumentManager.MdiActiveDocument;
                if (values.Length < 2 || doc == null || !string.Equals(Convert.ToString(values[0].Value), "Command", StringComparison.OrdinalIgnoreCase))
                    return RTERROR;
                var parameters = new object[values.Length - 1];
                for (int i = 1; i < values.Length; i++)
                    parameters[i - 1] = values[i].Value;
                doc.Editor.Command(parameters);
                return RTNORM;
            }
            catch (Exception e)
            {
                // Nothing may leave a callback of native code.
                CommandLine.Write("Error in gcedInvoke: " + e + Environment.NewLine);
                return RTERROR;
            }
        }

        /// <summary>gcedPostCommand: the UTF-16 command string goes to the command line's input.</summary>
        private static int Post(IntPtr command)
        {
            try
            {
                string text = (Marshal.PtrToStringUni(command) ?? string.Empty).Trim();
                const string lisp = "(command";
                if (text.StartsWith(lisp, StringComparison.OrdinalIgnoreCase) && text.EndsWith(")", StringComparison.Ordinal))
                    text = text.Substring(lisp.Length, text.Length - lisp.Length - 1).Trim();
                CommandLine.Enqueue(text);
                return 1;
            }
            catch (Exception e)
            {
                CommandLine.Write("Error in gcedPostCommand: " + e + Environment.NewLine);
                return 0;
            }
        }
    }
}
