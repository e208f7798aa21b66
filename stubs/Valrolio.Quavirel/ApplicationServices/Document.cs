// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Document (a drawing open in the application, with its
// database, editor, lock and command events), DocumentLock and the command event types.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Windows;

namespace Valrolio.Quavirel.ApplicationServices
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    /// <summary>Arguments of the command events.</summary>
    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        /// <summary>Global name of the command, upper case.</summary>
        public string GlobalCommandName { get; }
    }

    public enum DocumentLockMode
    {
        NotLocked = 0,
        AutoWrite = 1,
        NotLockedCommand = 2,
        ProtectedAutoWrite = 4,
        Read = 8,
        Write = 16,
        ExclusiveWrite = 32,
    }

    /// <summary>A lock on a document, released by Dispose. The stand-in runs one command at a time: the lock only counts.</summary>
    public sealed class DocumentLock : IDisposable
    {
        private Document _document;

        internal DocumentLock(Document document)
        {
            _document = document;
            _document.LockCount++;
        }

        public void Dispose()
        {
            if (_document == null)
                return;
            _document.LockCount--;
            _document = null;
        }
    }

    /// <summary>A drawing open in the application.</summary>
    public sealed partial class Document
    {
        private readonly List<string> _commands = new List<string>();
        private readonly Window _window = Window.ForDocument();
        private Editor _editor;
        private object _acadDocument;

        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            _editor = new Editor(this);
        }

        public Database Database { get; private set; }

        public Editor Editor
        {
            get { return _editor; }
        }

        /// <summary>Full path of the drawing file, or the name of a new drawing ("Drawing1.dwg").</summary>
        public string Name { get; internal set; }

        public TransactionManager TransactionManager
        {
            get { return Database.TransactionManager; }
        }

        /// <summary>The document's window: the stand-in has no native one.</summary>
        public Window Window
        {
            get { return _window; }
        }

        /// <summary>Global name of the command running in this document, or an empty string.</summary>
        public string CommandInProgress
        {
            get { return _commands.Count == 0 ? string.Empty : _commands[_commands.Count - 1]; }
        }

        internal int LockCount { get; set; }

        public event CommandEventHandler CommandWillStart;

        public event CommandEventHandler CommandEnded;

        public event CommandEventHandler CommandCancelled;

        public event EventHandler ImpliedSelectionChanged;

        /// <summary>The late-bound document object: Save() and Close().</summary>
        public object GetAcadDocument()
        {
            if (_acadDocument == null)
            {
                dynamic acad = new ExpandoObject();
                acad.Save = (Action)(() => DocumentExtension.SaveDocument(this, Name));
                acad.Close = (Action)(() => DocumentExtension.CloseInternal(this, true, null));
                _acadDocument = acad;
            }
            return _acadDocument;
        }

        public DocumentLock LockDocument()
        {
            return new DocumentLock(this);
        }

        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails)
        {
            return new DocumentLock(this);
        }

        /// <summary>
        /// Queues the text on the command line's input, where it is read after what is already queued (see the input rule
        /// of <see cref="CommandLine"/>). The flags change nothing in the stand-in.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            CommandLine.Enqueue(command);
        }

        /// <summary>Wraps the document of a native window: the stand-in has no native windows.</summary>
        internal static long GcApCreateWrapperForDbObject(NativeRef<GcApDocWindow> window)
        {
            return 0;
        }

        internal void BeginCommand(string globalName)
        {
            _commands.Add(globalName);
            CommandWillStart?.Invoke(this, new CommandEventArgs(globalName));
        }

        internal void EndCommand(string globalName, bool cancelled)
        {
            _commands.Remove(globalName);
            // A document closed during the command (a session command closing it) is gone: it raises no more events.
            if (Database == null)
                return;
            if (cancelled)
                CommandCancelled?.Invoke(this, new CommandEventArgs(globalName));
            else
                CommandEnded?.Invoke(this, new CommandEventArgs(globalName));
        }

        internal void OnImpliedSelectionChanged()
        {
            ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Close()
        {
            if (Database != null)
            {
                Database.Dispose();
                Database = null;
            }
            _window.Dispose();
        }
    }
}
