/*
 * Wraps a Database created in the constructor so that objects living longer than that database can
 * hold it and release it explicitly. Callers construct it and may load a DWG through either
 * ReadDwgFile overload. They then work inside transactions from StartTransaction and may write
 * back to the database's own file name with Save. Dispose releases the wrapped database once.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;
using System;
using System.IO;

namespace EVNETO.Common.Page
{
    /// <summary>
    /// Quavirel.DatabaseServices.Database用のラッパー。
    /// Databaseより寿命が長いオブジェクトが居たら使って下さい。
    /// </summary>
    public class CadDatabase : IDisposable
    {
        /// <summary>
        /// Set after the first Dispose call, so later calls, including the finalizer, do not
        /// dispose the database again.
        /// </summary>
        private bool Disposed = false;

        public CadDatabase(bool buildDefaultDrawing)
        {
            // The second constructor argument is fixed to true; the caller chooses only whether a
            // default drawing is built.
            Database = new Database(buildDefaultDrawing, true);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~CadDatabase()
        {
            // Passes false, so a finalizer run never touches the wrapped Database, which is itself
            // a managed object that may already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer has nothing left to do, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        /// <param name="disposing">ガベージコレクタ経由でないのならtrue。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Managedリソースの解放
                    if (Database != null)
                    {
                        Database.Dispose();
                    }
                }
            }
            Disposed = true;     // Disposeが2度呼び出された場合の対策
        }

        /// <summary>
        /// DWGファイルを読み込みます
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="fileSharing">アクセスモード</param>
        /// <param name="allowCPConversion">コードページコンバートを使うかどうか</param>
        /// <param name="password">パスワード</param>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion,
                                string password)
        {
            Database.ReadDwgFile(fileName, fileSharing, allowCPConversion, password);
        }

        /// <summary>
        /// DWGファイルを読み込みます
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="mode">オープンモード</param>
        /// <param name="allowCPConversion">コードページコンバートを使うかどうか</param>
        /// <param name="password">パスワード</param>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion,
                                string password)
        {
            Database.ReadDwgFile(fileName, mode, allowCPConversion, password);
        }

        /// <summary>
        /// Databaseを取得
        /// </summary>
        public Database Database { get; protected set; }

        /// <summary>
        /// Databaseのトランザクションを開始する
        /// </summary>
        /// <returns>トランザクション</returns>
        public Transaction StartTransaction()
        {
            if (this.Database != null)
            {
                // Each call starts a new transaction on the wrapped database; the caller owns it
                // and must commit or dispose it.
                return Database.TransactionManager.StartTransaction();
            }
            else
            {
                SystemManager.Instance.LOGGER.Fatal("DBがnullです");
                // A null Database can only come from a derived class through the protected setter;
                // it is logged as fatal before the exception is thrown.
                throw new InvalidOperationException("DBがnullです");
            }
        }

        /// <summary>
        /// 上書き保存
        /// </summary>
        public void Save()
        {
            if (this.Database != null)
            {
                // Overwrites the file the database reports as its Filename; with a null Database
                // the call does nothing.
                DwgInfoUtils.SaveAs(this.Database, this.Database.Filename, true);
            }
        }
    }
}
