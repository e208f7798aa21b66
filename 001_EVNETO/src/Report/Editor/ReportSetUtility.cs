/*
 * Manages the SQLite table that groups report pages into numbered sets, one row per set number and
 * page index. The constructor creates the table if absent and caches its contents in _tbl. Lookups
 * by handle and page node id read that cache, while GetNumMax, AddNewRow and the deletes go to the
 * database. AddNewRow refreshes the cache but the delete methods do not, so GetTable must run
 * again before lookups that should reflect a delete.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;

namespace EVNETO.Report.Editor
{
    /// <summary>
    /// レポートセットに登録されているレポート数を監理するテーブルを編集するクラス
    /// </summary>
    public class ReportSetUtility
    {
        //プロパティの実体
        DataTable _tbl = new DataTable();
        #region SQLite文
        /// <summary>
        /// select文
        /// </summary>
        string allSelect = string.Format("SELECT * FROM {0}", ProjectDBDef.TableNames.DWG_ReportSet);
        /// <summary>
        /// Create文
        /// </summary>
        string QueryCreateReportSetTable = string.Format("CREATE TABLE IF NOT EXISTS {0} (", ProjectDBDef.TableNames.DWG_ReportSet) +
                string.Format("{0} INTEGER NOT NULL, ", ProjectDBDef.DWG_ReportSet.Number) +
                string.Format("{0} INTEGER NOT NULL, ", ProjectDBDef.DWG_ReportSet.PageNodeId) +
                string.Format("{0} TEXT NOT NULL, ", ProjectDBDef.DWG_ReportSet.Handle) +
                string.Format("{0} INTEGER NOT NULL, ", ProjectDBDef.DWG_ReportSet.pIndex) +
                //PRIMARY KEY
                string.Format("PRIMARY KEY ({0}, {1})", ProjectDBDef.DWG_ReportSet.Number, ProjectDBDef.DWG_ReportSet.pIndex) +
                ")";
        #endregion


        /// <summary>
        /// すでにあるデータベース内のレポートセット管理テーブルを参考にロードする
        /// </summary>
        public ReportSetUtility(DBConnection conn)
        {
            // The table must exist before GetTable's SELECT, so this order matters.
            CreateTable(conn);
            GetTable(conn);
        }

        /// <summary>
        /// テーブル情報を作る
        /// </summary>
        /// <param name="conn"></param>
        public DataTable GetTable(DBConnection conn)
        {
            DataTable tbl = new DataTable();
            using (var connAdp = new DBConnectionAdapter(conn))
            {
                // The result replaces the cache; the returned table is the same object as _tbl.
                _tbl = connAdp.Execute(allSelect);
            }
            return _tbl;
        }

        /// <summary>
        /// テーブルを作る
        /// </summary>
        /// <param name="conn"></param>
        public void CreateTable(DBConnection conn)
        {
            conn.Execute(QueryCreateReportSetTable);
        }

        /// <summary>
        /// 現在のレポートセット番号の最大値を求める
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public int GetNumMax(DBConnection conn)
        {
            int tmp = 0;
            bool bFirst = false;

            // COUNT runs first because MAX over an empty table yields NULL, which would reach
            // int.Parse as an empty string and throw; an empty table returns 0.
            string select = string.Format("SELECT COUNT(*) From {0}", ProjectDBDef.TableNames.DWG_ReportSet);
            DataTable tbl = new DataTable();
            using (var connAdp = new DBConnectionAdapter(conn))
            {
                tbl = connAdp.Execute(select);
                if (int.Parse(tbl.Rows[0][0].ToString()) > 0)
                {
                    bFirst = true;
                }
            }

            if (bFirst)
            {
            select = string.Format("SELECT MAX(Number) From {0}", ProjectDBDef.TableNames.DWG_ReportSet);
                tbl = new DataTable();
                using (var connAdp = new DBConnectionAdapter(conn))
                {
                    tbl = connAdp.Execute(select);
                    // Rows numbered 1, 1 and 4 give 4.
                    tmp = int.Parse(tbl.Rows[0][0].ToString());
                }
            }

            return tmp;
        }

        /// <summary>
        /// 新しいレコードを作る
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="number"></param>
        /// <param name="pageNodeId"></param>
        /// <param name="handle"></param>
        public void AddNewRow(DBConnection conn, int number, int pageNodeId, string handle, int pindex)
        {
            using (var connAdp = new DBConnectionAdapter(conn))
            {
                // The whole table is re-read so the new row is appended to current data and the
                // cache also holds it.
                _tbl = connAdp.Execute(allSelect);
                // When the query returns no schema, the four columns are built by hand with
                // matching types so Rows.Add below can place values by position.
                if (_tbl.Columns.Count == 0)
                {
                    _tbl.Columns.Add(string.Format("{0}", ProjectDBDef.DWG_ReportSet.Number), typeof(long));
                    _tbl.Columns.Add(string.Format("{0}", ProjectDBDef.DWG_ReportSet.PageNodeId), typeof(long));
                    _tbl.Columns.Add(string.Format("{0}", ProjectDBDef.DWG_ReportSet.Handle), typeof(string));
                    _tbl.Columns.Add(string.Format("{0}", ProjectDBDef.DWG_ReportSet.pIndex), typeof(long));
                }
                // Values go in column order: number, page node id, handle, page index. A number
                // and page index pair already present conflicts with the table's primary key.
                _tbl.Rows.Add(number, pageNodeId, handle, pindex);

                connAdp.Update(_tbl);
            }
        }

        /// <summary>
        /// ハンドルとページ節点IDが一致するレコードと同じ番号を持つレコードをすべて取得する
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public List<DataRow> GetRow(string handle, long pageId)
        {
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow d in _tbl.Rows)
            {
                // Rows come from the cached table, so they are only as recent as the last GetTable
                // or AddNewRow. Field<long> needs Int64 columns, which the hand-built columns
                // also are.
                if (d.Field<long>(ProjectDBDef.DWG_ReportSet.PageNodeId) == pageId && d.Field<string>(ProjectDBDef.DWG_ReportSet.Handle) == handle)
                {
                    long number = d.Field<long>(ProjectDBDef.DWG_ReportSet.Number);
                    // Every row sharing the matched set number is added, the matched row included;
                    // if the handle and page match a row of set 5 holding pages 0 and 1, both rows
                    // are returned. Two matching rows in one set add that set twice.
                    list.AddRange(_tbl.Select(string.Format("{0}={1}", ProjectDBDef.DWG_ReportSet.Number, number)).ToList());
                }
            }
            return list;
        }

        /// <summary>
        /// 編集可能なメンバ一覧を取得
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public List<ReportSetRecord> GetMambers(string handle, long pageId)
        {
            List<ReportSetRecord> members = new List<ReportSetRecord>();

            // Rows that FromRow cannot convert are skipped, so the result may be shorter than
            // GetRow's.
            foreach (DataRow d in GetRow(handle, (int)pageId))
            {
                ReportSetRecord rec = ReportSetRecord.FromRow(d);
                if (rec != null)
                {
                    members.Add(rec);
                }
            }
            return members;
        }
        /// <summary>
        /// レポートセットを削除
        /// </summary>
        public bool DeleteReportSetRow(DBConnection conn, long number)
        {
            string delet = "DELETE FROM" + 
                string.Format(" {0}", ProjectDBDef.TableNames.DWG_ReportSet) + 
                string.Format(" WHERE {0} = {1} ",ProjectDBDef.DWG_ReportSet.Number, number);
            // All pages of the set are removed; the method returns true whenever Execute returns,
            // and _tbl still holds the old rows.
            conn.Execute(delet);

            return true;
        }

        /// <summary>
        /// レポートセット内の、該当代表ページレポートのみを削除
        /// </summary>
        public bool DeleteReportSetRow(DBConnection conn, long number, long index)
        {
            string delet = "DELETE FROM" +
                string.Format(" {0}", ProjectDBDef.TableNames.DWG_ReportSet) +
                string.Format(" WHERE {0} = {1} AND {2}={3} ",
                    ProjectDBDef.DWG_ReportSet.Number, number,
                    ProjectDBDef.DWG_ReportSet.pIndex, index
                    );
            // Only the row with this page index is removed, leaving the set's other pages in
            // place.
            conn.Execute(delet);

            return true;
        }
    }
}
