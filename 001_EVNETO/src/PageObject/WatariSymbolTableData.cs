/*
 * Runs read-only queries on the DWG_WatariSymbol table through the connection passed to each call;
 * the class holds no state and its constructor does nothing. SQL is built with string.Format:
 * signal codes are quoted and escaped by JoinSignalCodes, while page IDs are inserted as numbers.
 * Each method runs one query and collects the reader's rows. Page IDs and handles come back as
 * lists, and handle and page pairs come back as sets of IJEObjId.
 */
using EVNETO.Common.Utility;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 回路突合のワタリシンボルテーブルデータ操作
    /// </summary>
    public class WatariSymbolTableData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WatariSymbolTableData()
        {
        }

        /// <summary>
        /// 信号コードSQL連接
        /// </summary>
        /// <param name="signalCodes"></param>
        /// <returns></returns>
        private static string JoinSignalCodes(IEnumerable<string> signalCodes)
        {
            // Drops null codes and duplicates and escapes each code before quoting; for example
            // ["X1", null, "X1", "Y"] gives "'X1','Y'", and an empty input gives "''", so the IN
            // list matches only an empty SignalCode.
            return "'" + string.Join("','", signalCodes.Where(code => code != null).Distinct().Select(code => StringUtils.EscapeSql(code))) + "'";
        }

        /// <summary>
        /// 指定の条件で接続しているページIDを取得
        /// </summary>
        /// <param name="conn">IJECについてのDBコネクション</param>
        /// <param name="selfPageId">自身のページ</param>
        /// <param name="signalCodes">自身の信号コード・対象化の記号の信号コード</param>
        /// <returns></returns>
        public IEnumerable<long> QueryConnectedPageIds(Common.SQLite.DBConnection conn, long selfPageId, IEnumerable<string> signalCodes)
        {
            // Leaves out the caller's own page and uses DISTINCT, so each other page that shares a
            // signal code appears once.
            var sql = string.Format(@"SELECT DISTINCT PageNodeId FROM DWG_WatariSymbol WHERE PageNodeId != {0} AND SignalCode IN ({1})",
                selfPageId, JoinSignalCodes(signalCodes));
            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("sql: {0}", sql);
            var pageIds = new List<long>();
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // The first column is read as a 64-bit integer, which matches the long page
                    // IDs used elsewhere in this class.
                    pageIds.Add(r.GetInt64(0));
                }
            }
            return pageIds;
        }

        /// <summary>
        /// 単一ページで指定の条件で接続しているワタリシンボルのハンドルを取得する
        /// </summary>
        /// <param name="conn">IJECについてのDBコネクション</param>
        /// <param name="targetPageId">ターゲットのページ</param>
        /// <param name="signalCodes">自身の信号コード・対象化の記号の信号コード</param>
        /// <returns></returns>
        public IEnumerable<string> QueryWatariSymbolHandles(Common.SQLite.DBConnection conn, long targetPageId, IEnumerable<string> signalCodes)
        {
            // There is no DISTINCT here, so the list can hold the same handle more than once if
            // several matching rows exist on the page.
            var sql = string.Format(@"SELECT Handle FROM DWG_WatariSymbol WHERE PageNodeId = {0} AND SignalCode IN ({1})",
                targetPageId, JoinSignalCodes(signalCodes));
            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("sql: {0}", sql);
            var handles = new List<string>();
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    handles.Add(r.GetString(0));
                }
            }
            return handles;
        }

        /// <summary>
        /// ページのハンドルを取得
        /// </summary>
        /// <param name="conn">IJECについてのDBコネクション</param>
        /// <returns>ISet&lt;IJEObjId&gt;</returns>
        public ISet<Common.Page.IJEObjId> QueryAllPageHandles(Common.SQLite.DBConnection conn)
        {
            // Reads every row of the table with no filter; DISTINCT removes repeated handle and
            // page pairs before they reach the set.
            var sql = string.Format(@"SELECT DISTINCT Handle, PageNodeId FROM DWG_WatariSymbol");
            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("sql: {0}", sql);
            var handleSet = new HashSet<Common.Page.IJEObjId>();
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    string handle = r.GetString(0);
                    long pageNodeId = r.GetInt64(1);
                    // The set removes duplicates using the equality of IJEObjId, built from the
                    // page ID and the handle.
                    handleSet.Add(new Common.Page.IJEObjId(pageNodeId, handle));
                }
            }
            return handleSet;
        }

        /// <summary>
        /// ページのハンドルを取得
        /// </summary>
        /// <param name="conn">IJECについてのDBコネクション</param>
        /// <param name="pageNodeIds"></param>
        /// <returns></returns>
        public ISet<Common.Page.IJEObjId> QueryPageHandles(Common.SQLite.DBConnection conn, IEnumerable<long> pageNodeIds)
        {
            // Null or empty input logs a warning and returns an empty set without running a query;
            // the sequence is enumerated twice, once by Any and once by Join.
            if (pageNodeIds == null || !pageNodeIds.Any())
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.WarnFormat("対象のページの指定無し : pageNodeIds={0}", pageNodeIds);
                return new HashSet<Common.Page.IJEObjId>();
            }
            // The IDs are joined as plain numbers, so [3,7] gives "PageNodeId IN (3,7)"; unlike
            // the other queries, this SQL is not logged.
            var sql = string.Format(@"SELECT DISTINCT Handle, PageNodeId FROM DWG_WatariSymbol WHERE PageNodeId IN ({0})",
                string.Join(",", pageNodeIds));
            var handleSet = new HashSet<Common.Page.IJEObjId>();
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    string handle = r.GetString(0);
                    long pageNodeId = r.GetInt64(1);
                    handleSet.Add(new Common.Page.IJEObjId(pageNodeId, handle));
                }
            }
            return handleSet;
        }
    }
}
