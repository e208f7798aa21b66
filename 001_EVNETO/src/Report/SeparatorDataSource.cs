/*
 * Reads every separator row of one page into SeparatorRecord objects. Either the path constructor
 * is used, and each call opens and disposes its own connection, or the connection constructor is
 * used, and the given connection is queried directly.
 */
using System.Collections.Generic;
using System.Data;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    /// <summary>
    /// セパレータのデータソース
    /// </summary>
    public class SeparatorDataSource
    {
        private readonly string _dbPath;
        /// <summary>
        /// Set only by the second constructor and never disposed here; when it is null, the path
        /// constructor was used.
        /// </summary>
        private readonly DBConnection _conn;

        public SeparatorDataSource(string dbPath)
        {
            _dbPath = dbPath;
        }

        public SeparatorDataSource(DBConnection conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// セパレータを取得するSQLを作成する。
        /// </summary>
        private string CreateSql(long pageNodeId)
        {
            // The page id is a long, so it is written into the WHERE clause as a plain number,
            // e.g. 12 gives PageNodeId = 12.
            return 
                    $@"SELECT *" +
                    $@" FROM {ProjectDBDef.TableNames.DWG_Separator} " +
                    $@" WHERE {ProjectDBDef.DWG_Separator.PageNodeId} = {pageNodeId}";
        }

        /// <summary>
        /// DBからデータを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SeparatorRecord> GetSeparatorRecords(long pageNodeId)
        {
            var sql = CreateSql(pageNodeId);
            SystemManager.Instance.LOGGER.Info(sql);
            DataTable dt;
            // The choice of connection depends on which constructor ran, and only the connection
            // opened here is disposed.
            if (_conn == null)
            {
                using (DBConnection conn = new DBConnection())
                {
                    // コネクションにDBファイルを指定
                    conn.Connect(_dbPath, true);

                    // 渡したSQL文を実行してデータテーブルで受け取る
                    dt = conn.Execute(sql);
                }
            }
            else
            {
                // 渡したSQL文を実行してデータテーブルで受け取る
                dt = _conn.Execute(sql);
            }

            var result = new List<SeparatorRecord>();
            foreach (DataRow row in dt.Rows)
            {
                result.Add(new SeparatorRecord(row));
            }

            // An empty list is returned when the page has no separators.
            return result;
        }
    }
}
