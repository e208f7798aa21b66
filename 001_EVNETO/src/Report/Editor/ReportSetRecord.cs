/*
 * Holds one row of the report-set table as read-only values: set number, page node id, handle and
 * page index, built only through FromRow.
 */
using System.Data;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;

namespace EVNETO.Report.Editor
{
    /// <summary>
    /// レポートセット管理テーブルの１レコード
    /// </summary>
    public class ReportSetRecord
    {
        public const int StartPageIndex = 0;

        /// <summary>
        /// 基礎となるレポートリストの番号
        /// </summary>
        public long Number { get; private set; }

        /// <summary>
        /// ページ節点ID
        /// 可変長レポートの末尾ページを指す
        /// </summary>
        public long PageNodeId { get; private set; }

        /// <summary>
        /// ｈハンドル
        /// </summary>
        public string Handle { get; private set; }

        /// <summary>
        /// ページ番号
        /// </summary>
        public long PageIndex { get; private set; }


        /// <summary>
        /// Private so that records can only be made by FromRow.
        /// </summary>
        private ReportSetRecord()
        {
            // nop
        }

        public static ReportSetRecord FromRow(DataRow row)
        {
            ReportSetRecord rs = new ReportSetRecord();
            // Any failed read, such as a missing column, a DBNull in a long field or a value of
            // another type, makes the whole result null rather than partly filled, so callers must
            // check for null.
            try
            {
                rs.Number = row.Field<long>(ProjectDBDef.DWG_ReportSet.Number);
                rs.PageNodeId = row.Field<long>(ProjectDBDef.DWG_ReportSet.PageNodeId);
                rs.Handle = row.Field<string>(ProjectDBDef.DWG_ReportSet.Handle);
                rs.PageIndex = row.Field<long>(ProjectDBDef.DWG_ReportSet.pIndex);
            }
            catch
            {
                rs = null;
            }
            return rs;
        }
    }
}
