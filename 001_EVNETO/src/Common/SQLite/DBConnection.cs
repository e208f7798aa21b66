/*
 * Wraps a connection to one SQLite database file, with at most one current transaction. Connect
 * builds a pooled connection string in WAL journal mode and opens the connection. Execute and
 * ExecuteNonExcp run any statement through a data adapter, inside the current transaction when one
 * is open. Disconnect or Dispose releases the transaction, clears the pool and drops the
 * connection. Statement text mostly comes from SQLCreater, as in GetFieldNames, and
 * BeginTransaction must come before CommitTransaction or RollbackTransaction.
 */
using EVNETO.Common.IJEApp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace EVNETO.Common.SQLite
{

    public class DBConnection:IDisposable
    {
        public string Path { get; private set; }
        /// <summary>
        /// Null until Connect runs and again after Disconnect; Connect builds a new connection only
        /// while this is null.
        /// </summary>
        public System.Data.SQLite.SQLiteConnection Connection;
        /// <summary>
        /// Shared by Execute and ExecuteNonExcp; BeginTransaction sets it, and Commit, Rollback or
        /// Disconnect clears it.
        /// </summary>
        private System.Data.SQLite.SQLiteTransaction Transaction;
        private Boolean Disposed;

        /// <summary>
        /// Leaves Connection and Path unset, so Connect must be called before any Execute method.
        /// </summary>
        public DBConnection()
        {

        }

        /// <summary>
        /// 任意のファイルとのDB接続を行う
        /// </summary>
        /// <param name="pooling">Trueだと接続破棄時にSQLiteConnectionは破棄されない</param>
        /// <param name="DBPath">DBのファイルパス</param>
        public DBConnection(string DBPath, bool pooling = true)
        {
            this.Connect(DBPath, pooling);
            this.Path = DBPath;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~DBConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposeメソッド
        /// </summary>
        public void Dispose()
        {
            // Path is null here if Connect was never called, as with the parameterless
            // constructor.
            SystemManager.Instance.LOGGER.InfoFormat("Dispose[{0}]", Path);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing)
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // Only an explicit Dispose closes the connection; the finalizer just marks the
                // object disposed.
                if (disposing)
                {
                    Disconnect();
                }
                // Note disposing has been done.
                Disposed = true;
            }
        }

        /// <summary>
        /// 任意のファイルとのDB接続を行う
        /// </summary>
        /// <param name="DBPath">DBのファイルパス</param>
        public void Connect(string DBPath, bool pooling = true)
        {
            // Clearing the flag lets a disposed instance be connected again and disposed once
            // more.
            this.Disposed = false;

            if(!File.Exists(DBPath))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ファイルが見つからない。{0}", DBPath);
                throw new FileNotFoundException(DBPath);
            }
            string path = DBPath;
            if (Connection == null)
            {
                // A UNC path such as \\server\share\a.db gets two more leading backslashes, giving
                // \\\\server\share\a.db as the data source.
                if ("\\\\" == path.Substring(0,2) )
                {
                    path = "\\\\" + DBPath;
                }
                // bool.ToString yields True or False, which becomes the Pooling value in the
                // connection string.
                string p = pooling.ToString();
                string connectString = string.Format("Data Source={0};version=3;Pooling={1};Max Pool Size=5;synchronous=Normal;journal mode=Wal;", path, p);
                Connection = new System.Data.SQLite.SQLiteConnection(connectString);
                this.Connection.DefaultTimeout = 30;
                this.Connection.BusyTimeout = 30;
            }
            // Recorded before opening, so Path is set even if Open fails below.
            Path = DBPath;
            try
            {
                // Open failures are only logged, so callers get no exception and the connection
                // stays unopened.
                this.Connection.Open();
            }
            catch(Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            // デバッグ用にログ出力する
            SystemManager.Instance.LOGGER.Debug("DB接続：SQLite3");
        }

        /// <summary>
        /// DB切断
        /// </summary>
        public void Disconnect()
        {
            // Any open transaction is disposed without a commit before the connection closes.
            if (Transaction != null)
            {
                Transaction.Dispose();
                Transaction = null;
            }
            if (Connection != null)
            {
                // Clearing the pool before Close drops pooled handles to this file, so the next
                // Connect builds a fresh connection and does not reuse a pooled one.
                System.Data.SQLite.SQLiteConnection.ClearPool(Connection);
                Connection.Close();
                Connection.Dispose();
                Connection = null;
            }
        }

        // SQLの実行
        public System.Data.DataTable Execute(string sql)
        {
            System.Data.DataTable tbl = new System.Data.DataTable();
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, Connection))
            {
                // Enlists the command in the open transaction, so its changes are committed or
                // rolled back with it.
                if (Transaction != null)
                {
                    cmd.Transaction = Transaction;
                }

                using (System.Data.SQLite.SQLiteDataAdapter apt = new System.Data.SQLite.SQLiteDataAdapter(cmd))
                {
                    cmd.Connection = Connection;
                    // Fill returns the result rows; a statement that yields no rows, such as an
                    // UPDATE, leaves the table empty.
                    apt.Fill(tbl);
                }
            }

            return tbl;
        }

        /// <summary>
        /// エラーを発生させずにSQLを実行
        /// </summary>
        /// <param name="sql"></param>
        /// <returns>実行に失敗するとnull</returns>
        public System.Data.DataTable ExecuteNonExcp(string sql)
        {
            System.Data.DataTable tbl = new System.Data.DataTable();
            try
            {

                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, Connection))
                {
                    if (Transaction != null)
                    {
                        cmd.Transaction = Transaction;
                    }

                    using (System.Data.SQLite.SQLiteDataAdapter apt = new System.Data.SQLite.SQLiteDataAdapter(cmd))
                    {
                        cmd.Connection = Connection;
                        apt.Fill(tbl);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                // On any failure the caller gets null and no partial table, so the caller must
                // test for null.
                return null;
            }
            return tbl;
        }

        // SQLの実行
        public object ExecuteScaler(string sql)
        {
            object value = null;
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, Connection))
            {
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows; this command is not given the current transaction.
                value = cmd.ExecuteScalar();
            }
            return value;
        }

        /// <summary>
        /// トランザクションの開始
        /// </summary>
        public void BeginTransaction()
        {
            // Replaces any earlier Transaction reference without ending it.
            Transaction = this.Connection.BeginTransaction();
        }

        // commit
        public void CommitTransaction()
        {
            // Requires an earlier BeginTransaction; with Transaction null, this line throws a
            // NullReferenceException.
            Transaction.Commit();
            Transaction.Dispose();
            Transaction = null;
        }

        // rollback
        public void RollbackTransaction()
        {
            Transaction.Rollback();
            Transaction.Dispose();
            Transaction = null;
        }

        /// <summary>
        /// テーブルの定義を取得する
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns>列名の一覧</returns>
        public List<string> GetFieldNames(string tblName)
        {
            var tbl = Execute(SQLCreater.GetTableInfo(tblName));
            if (tbl != null)
            {
                return tbl.AsEnumerable().Select(r => r.Field<string>(SQLCreater.TableInfoFields.name.ToString())).ToList();
            }

            return null;
        }

        #region DB作成メソッド

        public static void CreateFile(string filePath)
        {
            // Creates an empty database file at the path and opens no connection.
            System.Data.SQLite.SQLiteConnection.CreateFile(filePath);

        }

        #endregion
    }
}
