/*
 * Runs SQL on the work database connection and binds the given values in order to the parameters
 * @p0, @p1 and so on. Execute and Query both log the SQL and build their command through
 * CreateCommand. LastInsertRowId reads the rowid on the same connection, so it must be called
 * after the insert on that connection.
 */
using System.Data;
using System.Data.SQLite;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// ワークDBへ値をパラメータとして渡してSQLを実行する。
    /// SQL中の @p0, @p1 … に values の順で値が入る（null は NULL）。
    /// </summary>
    internal static class WorkDbCommand
    {
        /// <summary>
        /// 更新系SQLを実行する
        /// </summary>
        /// <returns>影響を受けた行数</returns>
        public static int Execute(DBConnection db, string sql, params object[] values)
        {
            SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
            using (SQLiteCommand cmd = CreateCommand(db, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 検索系SQLを実行する
        /// </summary>
        public static DataTable Query(DBConnection db, string sql, params object[] values)
        {
            SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
            DataTable tbl = new DataTable();
            using (SQLiteCommand cmd = CreateCommand(db, sql, values))
            using (SQLiteDataAdapter apt = new SQLiteDataAdapter(cmd))
            {
                // Fill creates the columns and rows from the result; a query with no matching rows
                // returns a table with columns but no rows.
                apt.Fill(tbl);
            }
            return tbl;
        }

        /// <summary>
        /// 最後に挿入した行のROWIDを取得する
        /// </summary>
        public static long LastInsertRowId(DBConnection db)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT last_insert_rowid()", db.Connection))
            {
                // SQLite returns 0 when no insert has been made on this connection;
                // Convert.ToInt64 unboxes the scalar into a long.
                return System.Convert.ToInt64(cmd.ExecuteScalar());
            }
        }

        private static SQLiteCommand CreateCommand(DBConnection db, string sql, object[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, db.Connection);
            // A null array, passed explicitly, adds no parameters, so the SQL must then contain no
            // @p placeholders.
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The name comes from the index, so values[0] binds to @p0; null is turned
                    // into DBNull.Value so that the provider sends SQL NULL.
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? System.DBNull.Value);
                }
            }
            return cmd;
        }
    }
}
