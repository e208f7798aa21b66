/*
 * Keeps one SQLite connection open between calls and runs queries and statements on it. The
 * connection is either opened here from a file path or borrowed from a DBConnection. Execute fills
 * a DataTable and stores the SQLiteDataAdapter it built in the shared adapter field. Update later
 * pushes table edits back through that same adapter, so Update only works after an Execute on the
 * table being edited. Disconnect and Dispose release the adapter, and they close the connection
 * only when this object opened it.
 */
namespace EVNETO.Common.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Linq;

    using EVNETO.Common.IJEApp;

    /// <summary>
    /// SQLiteデータベースとの通信経路がオープンのままの状態でデータベースを取得する（SQLite）
    /// </summary>
    public class DBConnectionAdapter : IDisposable
    {
        #region :: Private 変数 ::

        /// <summary>
        /// SQLｉｔｅアダプター
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// SQLｉｔｅアダプター
        /// </summary>
        private SQLiteDataAdapter _adapter;

        /// <summary>
        /// ディスポーズ済みか？
        /// </summary>
        private bool Disposed;

        /// <summary>
        /// コネクションをクローズするか（DBConnクラスから引き継いだ場合はクローズさせない）
        /// </summary>
        private bool _autoCloseConnection = true;

        /// <summary>
        ///データベースファイルパス情報
        /// </summary>
        private readonly string DBPath = string.Empty;

        #endregion

        #region :: パブリック Property ::

        /// <summary>
        /// SQLｉｔｅアダプター
        /// </summary>
        public SQLiteDataAdapter DataAdapter
        {
            get
            {
                return _adapter;
            }
        }

        #endregion

        #region :: コンストラクタ・デストラクタ ::

        /// <summary>
        /// DBConnectionを使用するクラス用
        /// </summary>
        public DBConnectionAdapter()
        {
        }

        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="path"></param>
        public DBConnectionAdapter(string path)
        {
            // The path is stored before Connect, which reads it to check the file and to build the
            // connection string.
            DBPath = path;
            // Throws FileNotFoundException when the file is missing, so construction fails instead
            // of leaving an unopened connection.
            Connect();
        }

        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="conn"></param>
        public DBConnectionAdapter(DBConnection conn)
        {
            DBPath = conn.Path;
            _connection = conn.Connection;
            // The connection belongs to the DBConnection, so Disconnect only drops the reference
            // and leaves it open.
            _autoCloseConnection = false;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~DBConnectionAdapter()
        {
            // Passes false so the finalizer does not call Disconnect on managed objects that may
            // already have been finalized.
            Dispose(false);
        }

        #endregion

        #region :: パブリック メソッド ::

        #region ::DB操作系::

        /// <summary>
        /// ディスポーズ
        /// </summary>
        public void Dispose()
        {
            // The path is logged on every call, including repeated calls after the object is
            // already disposed.
            SystemManager.Instance.LOGGER.InfoFormat("Dispose[{0}]", DBPath);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ディスポーズ
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Once the flag is set, further Dispose calls do nothing.
            if (Disposed)
            {
                return;
            }

            if (disposing == true)
            {
                Disconnect();
            }

            Disposed = true;
        }

        /// <summary>
        /// ＤＢ切断
        /// </summary>
        public void Disconnect()
        {
            if (_adapter != null)
            {
                _adapter.Dispose();
                _adapter = null;
            }

            if (_connection != null)
            {
                // A connection borrowed through the DBConnection constructor is left open for its
                // owner; only a connection opened here is closed and disposed.
                if (_autoCloseConnection)
                {
                    _connection.Close();
                    _connection.Dispose();
                }

                _connection = null;
            }
        }

        /// <summary>
        /// DBに接続
        /// </summary>
        private void Connect()
        {
            if (!File.Exists(this.DBPath))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ファイルが見つからない。{0}", this.DBPath);
                throw new FileNotFoundException(this.DBPath);
            }

            string path = DBPath;
            // When the path starts with two backslashes, two more are prepended; for example
            // \\host\db.sqlite becomes \\\\host\db.sqlite in the Data Source.
            if (this.DBPath.Substring(0, 2) == @"\\")
            {
                path = @"\\" + this.DBPath;
            }

            // Connect is called only from the path constructor, where the field is still null, so
            // a new connection is always built there.
            if (_connection == null)
            {
                // Pooling is on, with at most five pooled connections for this connection string.
                string connString = string.Format("Data Source={0};version=3;Pooling=True;Max Pool Size=5;", path);
                _connection = new SQLiteConnection(connString);
            }

            this._connection.Open();

            SystemManager.Instance.LOGGER.Debug("DB接続：SQLite3");
        }

        /// <summary>
        /// SQL実行
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Execute(string sql)
        {
            DataTable tbl = new DataTable();
            // Each call replaces the stored adapter, so a later Update uses the SELECT from the
            // most recent Execute.
            _adapter = new SQLiteDataAdapter(sql, _connection);

            try
            {

                _adapter.Fill(tbl);
            }
            catch (Exception ex)
            {
                // Any failure, such as bad SQL or a missing table, is logged at Debug level and
                // reported as null, so callers must check for null rather than catch.
                SystemManager.Instance.LOGGER.Debug(ex);
                return null;
            }

            return tbl;
        }

        /// <summary>
        /// SQL実行 (戻値なし)
        /// </summary>
        /// <param name="sql"></param>
        public void ExecuteNonQuery(string sql)
        {
            // Unlike Execute, errors here propagate to the caller.
            SQLiteCommand cmd = new SQLiteCommand(sql, this._connection);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// データテーブルで更新
        /// </summary>
        /// <param name="table"></param>
        public void Update(DataTable table)
        {
            // Without a prior Execute there is no adapter and no SELECT to derive commands from,
            // so the call does nothing.
            if (_adapter == null)
            {
                return;
            }

            // The builder attaches to the adapter and generates INSERT, UPDATE and DELETE commands
            // from its SELECT. OverwriteChanges makes UPDATE and DELETE match rows by primary key
            // only, not by their original values.
            SQLiteCommandBuilder builder = new SQLiteCommandBuilder(_adapter);
            builder.ConflictOption = ConflictOption.OverwriteChanges;
            try
            {
                _adapter.Update(table);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// テーブルのカラム名一覧取得
        /// </summary>
        /// <param name="tblName"></param>
        /// <returns></returns>
        public List<string> GetFieldNames(string tblName)
        {
            // Runs the table-info query built by SQLCreater and projects its name column, giving
            // the table's column names in the order the query returns them.
            DataTable tbl = this.Execute(SQLCreater.GetTableInfo(tblName));
            if (tbl != null)
            {
                return tbl.AsEnumerable().Select(r => r.Field<string>(SQLCreater.TableInfoFields.name.ToString())).ToList();
            }
            // Returns null, not an empty list, when Execute failed.
            return null;
        }
        #endregion

        #endregion
    }
}
