/*
 * Opens a drawing file for editing through one of two paths. If DwgInfoUtils.GetDocument returns a
 * document for the path, its database is used and it can optionally be locked. Otherwise the file
 * is read into a separate Database. Open must succeed before StartTransaction or Close do
 * anything. Close saves according to the path taken, and Dispose closes without saving.
 */
using System.IO;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using System.Windows.Forms;
using System;

namespace EVNETO.Common.Utility
{
    internal class DWGFileEditor : IDisposable
    {
        public string FilePath { get; private set; }
        public Document Doc { get; private set; }
        public Database Db { get; private set; }
        private DocumentLock _docLock;

        public DWGFileEditor(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Returns false when the path is empty or the file is missing, or when reading it throws.
        /// In that last case Db is left null, so the other methods do nothing.
        /// </summary>
        public bool Open(bool needDocumentLock)
        {
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                return false;
            }
            Doc = DwgInfoUtils.GetDocument(FilePath);
            if (Doc != null)
            {
                Db = Doc.Database;
                if (needDocumentLock)
                {
                    // The lock is kept in a field and held until Close releases it.
                    _docLock = Doc.LockDocument();
                }
            }
            else
            {
                Db = new Database(false, true);
                try
                {
                    Db.ReadDwgFile(FilePath, FileShare.Read, true, string.Empty);
                    Db.CloseInput(true);
                }
                catch (Exception)
                {
                    Db = null;
                }
            }
            return Db != null;
        }


        /// <summary>
        /// Returns null when Open was not called or failed, so callers must check the result.
        /// </summary>
        public Transaction StartTransaction()
        {
            if (Db == null)
            {
                return null;
            }
            return Db.TransactionManager.StartTransaction();
        }

        /// <summary>
        /// For a separately read database, saving writes back to FilePath and the database is then
        /// disposed. For a document, the save goes through DwgInfoUtils and only the lock is
        /// released; the document is not closed here.
        /// </summary>
        public void Close(bool save)
        {
            if (Db == null)
            {
                return;
            }
            if (Doc == null)
            {
                if (save)
                {
                    DwgInfoUtils.SaveAs(Db, FilePath, true);
                }
                Db.Dispose();
            }
            else
            {
                if (save)
                {
                    DwgInfoUtils.SaveWithoutUpdateWindow(Db);
                }
                if (_docLock != null)
                {
                    _docLock.Dispose();
                    _docLock = null;
                }
            }
        }

        /// <summary>
        /// Discards changes, so edits must be kept by calling Close(true) first.
        /// </summary>
        public void Dispose()
        {
            Close(false);
        }
    }
}
