// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the application's documents (new, open, activate, close,
// and their events), the extension methods that open and close documents, and the event argument types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>Raised when a command is about to lock the document; a handler may veto the command.</summary>
    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        internal DocumentLockModeChangedEventArgs(Document document, string globalCommandName)
        {
            Document = document;
            GlobalCommandName = globalCommandName;
        }

        internal Document Document { get; }

        public string GlobalCommandName { get; }

        internal bool Vetoed { get; private set; }

        /// <summary>Stops the command.</summary>
        public void Veto()
        {
            Vetoed = true;
        }
    }

    /// <summary>The documents open in the application.</summary>
    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        /// <summary>The documents in the order they were last activated, the active one last.</summary>
        private readonly List<Document> _activationOrder = new List<Document>();
        private Document _active;
        private int _newDrawings;

        internal DocumentCollection()
        {
        }

        public int Count
        {
            get { return _documents.Count; }
        }

        /// <summary>Whether the user may switch documents (not used by the stand-in itself).</summary>
        public bool DocumentActivationEnabled { get; set; } = true;

        /// <summary>The active document; setting it activates that document.</summary>
        public Document MdiActiveDocument
        {
            get { return _active; }
            set { Activate(value); }
        }

        public event DocumentCollectionEventHandler DocumentCreated;

        public event DocumentCollectionEventHandler DocumentToBeActivated;

        public event DocumentCollectionEventHandler DocumentActivated;

        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;

        public IEnumerator GetEnumerator()
        {
            return new List<Document>(_documents).GetEnumerator();
        }

        /// <summary>The document whose database this is, or null.</summary>
        public Document GetDocument(Database db)
        {
            return _documents.Find(d => d.Database == db);
        }

        /// <summary>Opens a drawing file as a new active document (the one already open with that path, if any).</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            string path = FullPath(fileName);
            Document open = _documents.Find(d => string.Equals(d.Name, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                Activate(open);
                return open;
            }
            var db = new Database(false, false);
            DocumentExtension.ReadDrawing(db, path);
            return AddDocument(new Document(db, path));
        }

        /// <summary>Full path of a file name; backslashes are taken as directory separators.</summary>
        internal static string FullPath(string fileName)
        {
            return Path.GetFullPath(fileName.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>A new drawing from a template file (a blank drawing when none is given) as the active document.</summary>
        internal Document Add(string templateFileName)
        {
            Database db;
            if (string.IsNullOrEmpty(templateFileName))
            {
                db = new Database(true, false);
            }
            else
            {
                db = new Database(false, false);
                DocumentExtension.ReadDrawing(db, FullPath(templateFileName));
            }
            _newDrawings++;
            return AddDocument(new Document(db, "Drawing" + _newDrawings + ".dwg"));
        }

        /// <summary>Asks the DocumentLockModeChanged handlers whether a command may run.</summary>
        internal bool AllowCommand(Document document, string globalName)
        {
            var args = new DocumentLockModeChangedEventArgs(document, globalName);
            DocumentLockModeChanged?.Invoke(this, args);
            return !args.Vetoed;
        }

        internal void Remove(Document document)
        {
            if (!_documents.Contains(document))
                return;
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
            _documents.Remove(document);
            _activationOrder.Remove(document);
            CommandLine.ForgetDocument(document);
            if (_active == document)
            {
                _active = null;
                if (Database.WorkingDatabase == document.Database)
                    Database.WorkingDatabase = null;
                if (_activationOrder.Count > 0)
                    Activate(_activationOrder[_activationOrder.Count - 1]);
            }
            document.Close();
        }

        private Document AddDocument(Document document)
        {
            _documents.Add(document);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            Activate(document);
            return document;
        }

        private void Activate(Document document)
        {
            if (document == null || document == _active || !_documents.Contains(document))
                return;
            DocumentToBeActivated?.Invoke(this, new DocumentCollectionEventArgs(document));
            _active = document;
            _activationOrder.Remove(document);
            _activationOrder.Add(document);
            Database.WorkingDatabase = document.Database;
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(document));
        }
    }

    public static class DocumentCollectionExtension
    {
        /// <summary>Opens a drawing file for writing.</summary>
        public static Document Open(this DocumentCollection docCol, string fileName)
        {
            return docCol.Open(fileName, false);
        }

        /// <summary>A new drawing from a template file (a blank drawing when the name is null or empty).</summary>
        public static Document Add(this DocumentCollection docCol, string templateFileName)
        {
            return docCol.Add(templateFileName);
        }
    }

    public static unsafe partial class DocumentExtension
    {
        /// <summary>The document whose late-bound document object this is.</summary>
        internal static Document FromAcadDocumentWorker(NativeRef<IUnknown> pUnk)
        {
            if (pUnk.IsNull())
                return null;
            IntPtr ptr = new IntPtr(pUnk.Ptr);
            try
            {
                object acad = Marshal.GetObjectForIUnknown(ptr);
                foreach (Document doc in Application.DocumentManager)
                {
                    if (ReferenceEquals(doc.GetAcadDocument(), acad))
                        return doc;
                }
                return null;
            }
            finally
            {
                Marshal.Release(ptr);
            }
        }

        /// <summary>Closes the document: saved first (to fileName, else its own file) unless discard.</summary>
        internal static void CloseInternal(Document doc, bool discard, string fileName)
        {
            if (doc == null)
                throw new ArgumentNullException();
            if (!discard)
                SaveDocument(doc, string.IsNullOrEmpty(fileName) ? doc.Name : fileName);
            Application.DocumentManager.Remove(doc);
        }

        /// <summary>Writes the document's drawing to the file, which becomes the document's name.</summary>
        internal static void SaveDocument(Document doc, string fileName)
        {
            string path = DocumentCollection.FullPath(fileName);
            WriteDrawing(doc.Database, path);
            doc.Name = path;
        }

        /// <summary>Reads a drawing file into the database.</summary>
        internal static void ReadDrawing(Database db, string path)
        {
            db.ReadDwgFile(path, FileShare.ReadWrite, true, string.Empty);
        }

        /// <summary>Writes the database to a drawing file.</summary>
        internal static void WriteDrawing(Database db, string path)
        {
            db.SaveAs(path, DwgVersion.Current, true);
        }
    }
}
